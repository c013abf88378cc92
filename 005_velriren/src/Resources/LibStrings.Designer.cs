namespace VelriRen
{
    /// <summary>
    /// Strongly typed access to the framework's texts in LibStrings.resx.
    /// </summary>
    public class LibStrings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("VelriRen.LibStrings", typeof(LibStrings).Assembly);

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string app_diag_prompt => ResourceManager.GetString("app_diag_prompt", Culture);
        public static string app_diag_send => ResourceManager.GetString("app_diag_send", Culture);
        public static string app_diag_title => ResourceManager.GetString("app_diag_title", Culture);
        public static string app_notif_channel => ResourceManager.GetString("app_notif_channel", Culture);
        public static string app_state_appversion => ResourceManager.GetString("app_state_appversion", Culture);
        public static string app_state_manufacturer => ResourceManager.GetString("app_state_manufacturer", Culture);
        public static string app_state_model => ResourceManager.GetString("app_state_model", Culture);
        public static string app_state_ossettings => ResourceManager.GetString("app_state_ossettings", Culture);
        public static string app_state_osversion => ResourceManager.GetString("app_state_osversion", Culture);
        public static string app_state_platform => ResourceManager.GetString("app_state_platform", Culture);
        public static string app_state_rawstate => ResourceManager.GetString("app_state_rawstate", Culture);
        public static string app_state_system => ResourceManager.GetString("app_state_system", Culture);
        public static string app_state_title => ResourceManager.GetString("app_state_title", Culture);
        public static string common_button_cancel => ResourceManager.GetString("common_button_cancel", Culture);
        public static string common_button_close => ResourceManager.GetString("common_button_close", Culture);
        public static string common_button_no => ResourceManager.GetString("common_button_no", Culture);
        public static string common_button_ok => ResourceManager.GetString("common_button_ok", Culture);
        public static string common_button_yes => ResourceManager.GetString("common_button_yes", Culture);
        public static string common_form_back => ResourceManager.GetString("common_form_back", Culture);
        public static string common_form_choice => ResourceManager.GetString("common_form_choice", Culture);
        public static string common_form_delete => ResourceManager.GetString("common_form_delete", Culture);
        public static string common_form_done => ResourceManager.GetString("common_form_done", Culture);
        public static string common_form_home => ResourceManager.GetString("common_form_home", Culture);
        public static string common_form_invalid => ResourceManager.GetString("common_form_invalid", Culture);
        public static string common_form_invalidint => ResourceManager.GetString("common_form_invalidint", Culture);
        public static string common_form_invalidnum => ResourceManager.GetString("common_form_invalidnum", Culture);
        public static string common_form_next => ResourceManager.GetString("common_form_next", Culture);
        public static string common_form_numeric => ResourceManager.GetString("common_form_numeric", Culture);
        public static string common_form_off => ResourceManager.GetString("common_form_off", Culture);
        public static string common_form_on => ResourceManager.GetString("common_form_on", Culture);
        public static string common_form_onlyfuture => ResourceManager.GetString("common_form_onlyfuture", Culture);
        public static string common_form_onlypast => ResourceManager.GetString("common_form_onlypast", Culture);
        public static string common_form_optional => ResourceManager.GetString("common_form_optional", Culture);
        public static string common_form_placeholder => ResourceManager.GetString("common_form_placeholder", Culture);
        public static string common_form_prev => ResourceManager.GetString("common_form_prev", Culture);
        public static string common_form_text => ResourceManager.GetString("common_form_text", Culture);
        public static string common_form_top => ResourceManager.GetString("common_form_top", Culture);
        public static string mesbox_details_category => ResourceManager.GetString("mesbox_details_category", Culture);
        public static string mesbox_details_code => ResourceManager.GetString("mesbox_details_code", Culture);
        public static string mesbox_details_module => ResourceManager.GetString("mesbox_details_module", Culture);
        public static string mesbox_details_priority => ResourceManager.GetString("mesbox_details_priority", Culture);
        public static string mesbox_details_title => ResourceManager.GetString("mesbox_details_title", Culture);
        public static string mesbox_list_clear => ResourceManager.GetString("mesbox_list_clear", Culture);
        public static string mesbox_list_empty => ResourceManager.GetString("mesbox_list_empty", Culture);
        public static string mesbox_list_title => ResourceManager.GetString("mesbox_list_title", Culture);
        public static string mesbox_notif_alert => ResourceManager.GetString("mesbox_notif_alert", Culture);
        public static string mesbox_notif_badge => ResourceManager.GetString("mesbox_notif_badge", Culture);
        public static string mesbox_notif_channels => ResourceManager.GetString("mesbox_notif_channels", Culture);
        public static string mesbox_notif_enabled => ResourceManager.GetString("mesbox_notif_enabled", Culture);
        public static string mesbox_notif_ioscenter => ResourceManager.GetString("mesbox_notif_ioscenter", Culture);
        public static string mesbox_notif_level => ResourceManager.GetString("mesbox_notif_level", Culture);
        public static string mesbox_notif_lockscreen => ResourceManager.GetString("mesbox_notif_lockscreen", Culture);
        public static string mesbox_notif_sound => ResourceManager.GetString("mesbox_notif_sound", Culture);
        public static string mesbox_notif_test => ResourceManager.GetString("mesbox_notif_test", Culture);
        public static string mesbox_notif_title => ResourceManager.GetString("mesbox_notif_title", Culture);
        public static string mesbox_notif_wantedlevel => ResourceManager.GetString("mesbox_notif_wantedlevel", Culture);
        public static string mestest_meslist_title => ResourceManager.GetString("mestest_meslist_title", Culture);
        public static string mestest_notifs_android => ResourceManager.GetString("mestest_notifs_android", Culture);
        public static string mestest_notifs_title => ResourceManager.GetString("mestest_notifs_title", Culture);
        public static string session_conf_url => ResourceManager.GetString("session_conf_url", Culture);
        public static string session_error_general => ResourceManager.GetString("session_error_general", Culture);
        public static string session_error_getdata => ResourceManager.GetString("session_error_getdata", Culture);
        public static string session_error_postdata => ResourceManager.GetString("session_error_postdata", Culture);
        public static string session_login_button => ResourceManager.GetString("session_login_button", Culture);
        public static string session_login_demo => ResourceManager.GetString("session_login_demo", Culture);
        public static string session_login_password => ResourceManager.GetString("session_login_password", Culture);
        public static string session_login_retry => ResourceManager.GetString("session_login_retry", Culture);
        public static string session_login_username => ResourceManager.GetString("session_login_username", Culture);
        public static string session_logout_prompt => ResourceManager.GetString("session_logout_prompt", Culture);
        public static string session_logout_title => ResourceManager.GetString("session_logout_title", Culture);
        public static string session_state_acclevel => ResourceManager.GetString("session_state_acclevel", Culture);
        public static string session_state_authexp => ResourceManager.GetString("session_state_authexp", Culture);
        public static string unit_length_foot => ResourceManager.GetString("unit_length_foot", Culture);
        public static string unit_length_inch => ResourceManager.GetString("unit_length_inch", Culture);
        public static string unit_length_kmeter => ResourceManager.GetString("unit_length_kmeter", Culture);
        public static string unit_length_meter => ResourceManager.GetString("unit_length_meter", Culture);
        public static string unit_length_mile => ResourceManager.GetString("unit_length_mile", Culture);
        public static string unit_length_mmeter => ResourceManager.GetString("unit_length_mmeter", Culture);
        public static string unit_length_naut => ResourceManager.GetString("unit_length_naut", Culture);
        public static string unit_pos_east => ResourceManager.GetString("unit_pos_east", Culture);
        public static string unit_pos_north => ResourceManager.GetString("unit_pos_north", Culture);
        public static string unit_pos_south => ResourceManager.GetString("unit_pos_south", Culture);
        public static string unit_pos_west => ResourceManager.GetString("unit_pos_west", Culture);
        public static string unit_speed_kmh => ResourceManager.GetString("unit_speed_kmh", Culture);
        public static string unit_speed_knot => ResourceManager.GetString("unit_speed_knot", Culture);
        public static string unit_speed_mph => ResourceManager.GetString("unit_speed_mph", Culture);
        public static string unit_speed_ms => ResourceManager.GetString("unit_speed_ms", Culture);
        public static string unit_temp_celcius => ResourceManager.GetString("unit_temp_celcius", Culture);
        public static string unit_temp_fahren => ResourceManager.GetString("unit_temp_fahren", Culture);
        public static string unit_temp_kelvin => ResourceManager.GetString("unit_temp_kelvin", Culture);
        public static string unit_time_day => ResourceManager.GetString("unit_time_day", Culture);
        public static string unit_time_hour => ResourceManager.GetString("unit_time_hour", Culture);
        public static string unit_time_min => ResourceManager.GetString("unit_time_min", Culture);
        public static string unit_time_month => ResourceManager.GetString("unit_time_month", Culture);
        public static string unit_time_msec => ResourceManager.GetString("unit_time_msec", Culture);
        public static string unit_time_sec => ResourceManager.GetString("unit_time_sec", Culture);
        public static string unit_time_today => ResourceManager.GetString("unit_time_today", Culture);
        public static string unit_time_year => ResourceManager.GetString("unit_time_year", Culture);
    }
}
