/*
 * A plain data holder with no logic except HasAddress. The two lists start empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace LorsaRix.JalreZoCloudServices
{
    /// <summary>
    /// A contact in the form shared by every provider. Multi-valued text fields (DigitalIds,
    /// ImportantDates, Occupations, Organizations, Obs) hold one entry per line.
    /// </summary>
    public class CommonContact
    {
        public string Id { get; set; }
        public string Fname { get; set; }
        public string Lname { get; set; }
        public string Initials { get; set; }
        public string Nick { get; set; }
        public string Web { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string Phone { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
        public string DigitalIds { get; set; }
        public string ImportantDates { get; set; }
        public string Occupations { get; set; }
        public string Organizations { get; set; }
        public string Obs { get; set; }
        public bool Active { get; set; }
        public DateTime? CreationDate { get; set; }
        public DateTime? ChangeDate { get; set; }
        /// <summary>
        /// A new contact can take entries here without a null check, though a setter may still
        /// replace either list with null.
        /// </summary>
        public List<string> OtherEmails { get; set; } = new List<string>();
        public List<string> OtherPhones { get; set; } = new List<string>();

        /// <summary>
        /// Only the five postal fields count; Mobile, Phone and Email do not. A contact whose only
        /// filled field is City = "x" has an address. A field holding just spaces also counts,
        /// since the test is IsNullOrEmpty.
        /// </summary>
        public bool HasAddress => !string.IsNullOrEmpty(Street) || !string.IsNullOrEmpty(City) || !string.IsNullOrEmpty(Region)
            || !string.IsNullOrEmpty(Country) || !string.IsNullOrEmpty(PostalCode);
    }
}
