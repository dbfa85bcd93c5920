using System;

namespace LorsaRix.JalreZoCloudServices {
    /// <summary>
    /// Types of services
    /// </summary>
    [Flags()]
    public enum ServiceTypes {
        // Services with valid definitions.
        Calendar = 0x1,
        /// <summary>
        /// Each service takes its own bit so values combine; a new service needs the next power of
        /// two, 0x20.
        /// </summary>
        Contacts = 0x2,
        Drive = 0x4,
        Files = Drive,
        /// <summary>
        /// Email and SendEmail are separate bits, so one can be selected without the other.
        /// </summary>
        Email = 0x8,
        SendEmail = 0x10,

        // Combinations.
        All = Calendar | Contacts | Drive | Email | SendEmail
    }
}
