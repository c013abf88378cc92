/*
 * Data classes for the JSON of the app-device, gateway and health-provider queries and mutations.
 * AppDevice nests the push settings in AppSettings and the notification choices in
 * AppNotificationSettings, and AppDeviceMutationResponse wraps an AppDevice with a success flag.
 * GatewayDevice nests its names, identifiers and a GatewayStatus, which holds the last measurement
 * of each listed type. HealthProviderSettings nests the HealthProviderFeatures flags.
 */
using System;
using System.Collections.Generic;

namespace PeldeVan.Fhir.Data
{
    /// <summary>
    /// The app on a patient's device (getAppDevices; sent as AppDeviceCreateInput / AppDeviceUpdateInput).
    /// </summary>
    public class AppDevice
    {
        public string id { get; set; }
        public string deviceName { get; set; }
        public string os { get; set; }
        public AppSettings appSettings { get; set; }
        public AppNotificationSettings notificationSettings { get; set; }
    }

    public class AppSettings
    {
        public string pushId { get; set; }
        public string appName { get; set; }
    }

    public class AppNotificationSettings
    {
        /// <summary>
        /// Every setting here is nullable, so a reply that leaves one out reads as null and not as
        /// false or zero.
        /// </summary>
        public bool? measurement { get; set; }
        public bool? deviation { get; set; }
        public bool? message { get; set; }
        public bool? reviewed { get; set; }
        public int? reminder { get; set; }
    }

    /// <summary>
    /// The reply of createAppDevice and updateAppDevice.
    /// </summary>
    public class AppDeviceMutationResponse
    {
        /// <summary>
        /// When false, appDevice is not checked here and may be absent.
        /// </summary>
        public bool success { get; set; }
        public AppDevice appDevice { get; set; }
    }

    /// <summary>
    /// The device that measured an observation (GraphQL appDeviceMeasurementDeviceInput).
    /// </summary>
    public class MeasurementDeviceInput
    {
    }

    /// <summary>
    /// A measurement gateway of the patient (gateways).
    /// </summary>
    public class GatewayDevice
    {
        public string id { get; set; }
        public List<FhirIdentifier> identifier { get; set; }
        public List<GatewayDeviceName> deviceName { get; set; }
        public string status { get; set; }
        public string manufacturer { get; set; }
        public string serialNumber { get; set; }
        public string modelNumber { get; set; }
        /// <summary>
        /// Nullable, so a missing value stays distinct from an unpaired device.
        /// </summary>
        public bool? isDeviceBtPaired { get; set; }
        public GatewayStatus gatewayStatus { get; set; }
        public string gatewayHostname { get; set; }
    }

    public class GatewayDeviceName
    {
        public string name { get; set; }
        public string type { get; set; }
    }

    public class GatewayStatus
    {
        public bool? connected { get; set; }
        /// <summary>
        /// Each entry pairs a measurement type with the time of its last value at this gateway.
        /// </summary>
        public List<GatewayMeasurement> lastMeasurements { get; set; }
        public DateTimeOffset? lastSeen { get; set; }
    }

    public class GatewayMeasurement
    {
        public string type { get; set; }
        public DateTimeOffset? time { get; set; }
    }

    /// <summary>
    /// What the patient's health provider offers (healthProviderSettings).
    /// </summary>
    public class HealthProviderSettings
    {
        public HealthProviderFeatures features { get; set; }
    }

    public class HealthProviderFeatures
    {
        /// <summary>
        /// Both features are nullable bools, so a reply without them gives null and not false.
        /// </summary>
        public bool? videoMeetings { get; set; }
        public bool? axisCameras { get; set; }
    }
}
