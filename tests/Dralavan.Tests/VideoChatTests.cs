/*
 * Tests the video meeting and chat modules end to end, starting from the health menu that
 * ModuleTests.HealthMenu opens. The constructor resets the server store, so each test starts from
 * the same records. Stored fetches one record by id so a test can watch a field change.
 * OpenVideoMenu and OpenChat wait for known content before returning, so the tests can read the
 * screen at once. Some tests change the store or a shared user first and put it back afterwards,
 * because those objects are shared by all tests.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Dralavan.Host;
using VelriRen.App;
using VelriRen.Data;
using Xamarin.Forms;
using Xunit;
using ZaldaTia;
using ZaldaTia.Video;
using static Dralavan.Tests.LoginTests;

namespace Dralavan.Tests
{
    /// <summary>Jobs of the video and chat modules, through the host with the stand-in servers.</summary>
    public class VideoChatTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this reset runs before every test in the
        /// class.
        /// </summary>
        public VideoChatTests()
        {
            LoginTests.Servers.ResetStore();
        }

        /// <summary>
        /// First throws when no record in that store has the given id.
        /// </summary>
        private static JsonObject Stored(string key, string id) =>
            LoginTests.Servers.ReadStore(key).AsArray().Cast<JsonObject>().First(o => (string)o["id"] == id);

        private static Device OpenVideoMenu()
        {
            Device device = ModuleTests.HealthMenu();
            device.Run("tap " + HealthStrings.video_list_title);
            Until(device, () => device.Screen().Contains("Questions about medication"));
            return device;
        }

        private static Device OpenChat()
        {
            Device device = ModuleTests.HealthMenu();
            device.Run("tap " + HealthStrings.chat_list_title);
            Until(device, () => device.Screen().Contains("Thank you, I will."));
            return device;
        }

        [Fact]
        public void VideoMenuListsTheCurrentAndPlannedMeetings()
        {
            string screen = OpenVideoMenu().Screen();
            // Each expected text is located in the screen string. The indexes must already be
            // ascending, and none may be -1. Ascending alone would let a missing first text pass,
            // since -1 still sorts first, which is why the second assertion is needed.
            int[] order = new[] { HealthStrings.video_list_current, "Weekly follow-up", HealthStrings.video_list_planned,
                "Questions about medication" }.Select(t => screen.IndexOf(t)).ToArray();
            Assert.Equal(order.OrderBy(i => i), order);
            Assert.DoesNotContain(-1, order);
        }

        [Fact]
        public void JoiningACurrentMeetingShowsItsPageAndSyncsTheDeviceSettings()
        {
            Device device = OpenVideoMenu();
            device.Run("tap Weekly follow-up");
            // Joining sends the device settings to the server, and the wait ends only once a
            // record has been stored.
            Until(device, () => LoginTests.Servers.ReadStore("reportedDeviceSettings").AsArray().Count > 0);
            Assert.IsType<VideoWebPage>(FormsHost.ShownPage);
            // The web view's URL carries the display name percent-encoded, with the space as %20.
            Assert.Contains("web " + LoginTests.Servers.BaseUrl + "/web/video/vn-1001?displayName=Nina%20Nurse&embed", device.Screen());
        }

        [Fact]
        public void WithAutoStartAMeetingIsJoinedAfterACountdown()
        {
            Device device = OpenVideoMenu();
            // Autostart is written to the persistent properties under the video module's id. This
            // happens inside a transaction and before the tap, so the meeting opens with it
            // already set.
            IDataHandle conf = DralavanApp.GetDralavanApp().GetPersistentProperties().GetHandle(VideoController.MODULE_ID);
            conf.StartTransaction();
            conf.SetValue(VideoController.CONF_AUTOSTART, true);
            conf.CommitTransaction();
            // With autostart on, tapping the meeting shows the countdown heading instead of the
            // video page.
            Assert.Contains(HealthStrings.video_autojoin_heading, device.Run("tap Weekly follow-up"));
            Assert.IsNotType<VideoWebPage>(FormsHost.ShownPage);
            var nav = (NavigationPage)Application.Current.MainPage; // another page shown over the countdown and closed
            nav.PushAsync(new ContentPage(), false);
            nav.PopAsync(false);
            // After another page is pushed and popped over the countdown, waiting 11000 ms must
            // still end on the video page.
            device.Run("wait 11000");
            Assert.IsType<VideoWebPage>(FormsHost.ShownPage);
        }

        [Fact]
        public void MeetingUrlCarriesADisplayNameWithAnAmpersand()
        {
            // Changes a shared user object, and the finally block restores it so later tests see
            // the usual name.
            Dralavan.Servers.OidcUser nurse = LoginTests.Servers.Users.First(u => u.Username == "nurse");
            nurse.Name = "Nina & Co";
            try
            {
                Device device = OpenVideoMenu();
                device.Run("tap Weekly follow-up");
                // The "&" must be encoded as %26. Otherwise it would end the displayName parameter
                // early.
                Assert.Contains("/web/video/vn-1001?displayName=Nina%20%26%20Co&embed&", device.Screen());
            }
            finally
            {
                nurse.Name = "Nina Nurse";
            }
        }

        [Fact]
        public void AssistanceRequestRefusesAnInvalidTimeAndStoresAValidOne()
        {
            Device device = OpenVideoMenu();
            device.Run("tap " + HealthStrings.video_list_request);
            // The date is tomorrow's, and choosing the custom time option addresses the time field
            // as #3.
            string day = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            device.Run("type #1 " + day);
            device.Run("pick #2 " + HealthStrings.video_request_customtime);
            device.Run("type #3 25:00");
            device.Run("type #4 My knee hurts");
            // An hour of 25 is refused with an alert, which must be closed with OK before the time
            // is fixed.
            Assert.Contains(HealthStrings.video_request_invalid, device.Run("tap " + HealthStrings.video_request_send));
            device.Run("tap OK");

            device.Run("type #3 10:30");
            device.Run("tap " + HealthStrings.video_request_send);
            Until(device, () => device.Screen().Contains(HealthStrings.video_request_sent));
            JsonNode request = LoginTests.Servers.ReadStore("assistanceRequests").AsArray().Last();
            Assert.Equal("My knee hurts", (string)request["reason"]);
            // The proposed time is stored as the date and the time joined by one space.
            Assert.Equal(day + " 10:30", (string)request["proposedTime"]);
            // The exact total relies on the constructor's reset of the store. The refused attempt
            // must add no record.
            Assert.Equal(4, LoginTests.Servers.ReadStore("assistanceRequests").AsArray().Count);
        }

        [Fact]
        public void ChatListsTheStoredMessagesTellingTheSendersApart()
        {
            string screen = OpenChat().Screen();
            // Rows show the sender, the text and a status, each on its own line indented by six
            // spaces. The patient's own message shows the name and the read mark, while the other
            // side shows a generic sender label.
            Assert.Contains("Ola Nordmann\n      Thank you, I will.\n      " + HealthStrings.chat_msg_read, screen);
            Assert.Contains(HealthStrings.chat_msg_other + "\n      We have booked a video meeting", screen);
        }

        [Fact]
        public void ChatMessageWithALinkTwiceShowsTextAndLinksInOrder()
        {
            // The stored message text is replaced with one URL used twice. Each occurrence must
            // become a braced link element, with the text around it kept in place.
            LoginTests.Servers.EditStore(s => s["communications"].AsArray().First(o => (string)o["id"] == "com-1")["payload"][0]["contentString"] =
                "Read https://care.example.org/diet first, then https://care.example.org/diet again");
            string link = "{" + HealthStrings.chat_msg_link + "}";
            Assert.Contains("Read " + link + " first, then " + link + " again", OpenChat().Screen());
        }

        [Fact]
        public void ChatMarksAnUnreadMessageRead()
        {
            // com-4 has no received field at first. Opening the chat must fill it in on the
            // server.
            Assert.Null(Stored("communications", "com-4")["received"]);
            Device device = OpenChat();
            Until(device, () => Stored("communications", "com-4")["received"] != null);
        }

        [Fact]
        public void ChatSendsATypedMessageAndShowsItSent()
        {
            Device device = OpenChat();
            device.Run("type " + HealthStrings.chat_send_placeholder + " See you at one");
            device.Run("tap " + HealthStrings.chat_send_button);
            // The sent row shows the logged-in user "nurse" and the sent status. The braced
            // placeholder with nothing after the colon shows that the input field was cleared.
            string written = "nurse\n      See you at one\n      " + HealthStrings.chat_msg_sent;
            Until(device, () => device.Screen().Contains(written));
            Assert.Contains("[" + HealthStrings.chat_send_placeholder + ": ]", device.Screen());

            // Leaving the chat and opening it again must still list the message, which this time
            // is loaded back from the server.
            device.Run("back");
            device.Run("tap " + HealthStrings.chat_list_title);
            Assert.Contains(written, device.Run("wait 1000"));
            JsonNode sent = LoginTests.Servers.ReadStore("communications").AsArray().Last();
            Assert.Equal("See you at one", (string)sent["payload"][0]["contentString"]);
            // A new message is stored without a received field until the other side reads it.
            Assert.Null(sent["received"]);
        }

        [Fact]
        public void ChatShowsAnErrorRowWhenLoadingFailsAndTappingItLoadsAgain()
        {
            Device device = ModuleTests.HealthMenu();
            // The patient list is kept so it can be restored, and it is emptied so that loading
            // the chat fails.
            JsonNode patients = LoginTests.Servers.ReadStore("patients");
            LoginTests.Servers.EditStore(s => s["patients"] = new JsonArray());
            device.Run("tap " + HealthStrings.chat_list_title);
            Until(device, () => device.Screen().Contains(HealthStrings.chat_list_error));
            Assert.Contains(HealthStrings.chat_get_error, device.Screen());
            // Loading fails with both an error row in the list and an alert, and the alert is
            // closed first.
            device.Run("tap OK");

            LoginTests.Servers.EditStore(s => s["patients"] = patients);
            // Tapping the error row after the data is restored loads the list again and removes
            // the row.
            device.Run("tap " + HealthStrings.chat_list_error);
            Until(device, () => device.Screen().Contains("Thank you, I will."));
            Assert.DoesNotContain(HealthStrings.chat_list_error, device.Screen());
        }

        [Fact]
        public void ChatLinkIsOpenedAfterAsking()
        {
            Device device = OpenChat();
            // Tapping a link first shows a prompt. The URI is opened only after OK.
            Assert.Contains(HealthStrings.chat_url_prompt, device.Run("tap " + HealthStrings.chat_msg_link));
            device.Run("tap OK");
            Until(device, () => FormsHost.OpenedUris.Contains("https://care.example.org/blood-pressure"));
        }
    }
}
