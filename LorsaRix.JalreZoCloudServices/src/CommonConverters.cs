/*
 * Converts contacts, calendars, events and mail messages between Google API types, Microsoft Graph
 * types and the program's common types. Each FromCloud overload reads one provider object into a
 * new common object. ToGoogleContact, ToMicrosoftContact and ToGoogleEvent create a provider
 * object holding the common Id and hand it to the matching Update method, which overwrites fields
 * in place and returns the same instance. CreateContactPatch instead returns a new Graph contact
 * that carries only the fields that differ. Both contact readers pass numbers through FormatPhone,
 * so the mobile, main and other-phone comparisons all work on digit-only strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GoogleContact = Google.Apis.PeopleService.v1.Data.Person;
using GoogleCalendar = Google.Apis.Calendar.v3.Data.Calendar;
using GoogleEvent = Google.Apis.Calendar.v3.Data.Event;
using GoogleMessage = Google.Apis.Gmail.v1.Data.Message;
using MicrosoftContact = Microsoft.Graph.Contact;
using MicrosoftCalendar = Microsoft.Graph.Calendar;
using MicrosoftEvent = Microsoft.Graph.Event;
using MicrosoftMessage = Microsoft.Graph.Message;

namespace LorsaRix.JalreZoCloudServices
{
    public static partial class CommonConverters
    {
        private static readonly Regex leadingPlusRegex = new Regex("^\\+");
        private static readonly Regex nonDigitRegex = new Regex("\\D");
        /// <summary>
        /// Not anchored and case-insensitive, so it matches a Google+ profile link anywhere in the
        /// value. FromCloud uses it to skip such links when it picks the Web value.
        /// </summary>
        private static readonly Regex googlePlusUrl = new Regex(@"https?://plus.google.com/\d+", RegexOptions.IgnoreCase);

        /// <summary>
        /// Returns "" rather than null for missing input. The contact readers depend on that when
        /// they exclude Mobile and Phone from the other-phone list.
        /// </summary>
        private static string FormatPhone(string p)
        {
            if (string.IsNullOrEmpty(p)) return "";
            // The leading "+" becomes the "00" prefix first, then every non-digit is removed, e.g.
            // "+44 20 7946 0000" -> "0044 20 7946 0000" -> "00442079460000".
            return nonDigitRegex.Replace(leadingPlusRegex.Replace(p, "00"), "");
        }

        private static DateTime FindLatest(params object[] args)
        {
            DateTime result = DateTime.MinValue;
            foreach (object a in args)
            {
                System.Reflection.PropertyInfo property = a.GetType().GetProperty("Metadata", typeof(Google.Apis.PeopleService.v1.Data.FieldMetadata));
                if (property != null)
                {
                    DateTime candidate = (DateTime) ((Google.Apis.PeopleService.v1.Data.FieldMetadata)property.GetValue(a)).Source.UpdateTime;
                    if (candidate > result) result = candidate;
                }
            }
            return result;
        }

        // From cloud to common
        public static CommonContact FromCloud(GoogleContact gc)
        {
            if (gc == null) return null;
            // Only an address whose metadata is flagged primary is used. If none is flagged, every
            // address field stays null.
            var prefAddr = gc.Addresses?.FirstOrDefault(x => x.Metadata.Primary == true);
            // Given and family names each come from the primary Names entry. Web is the first URL
            // that is not a Google+ profile. Mobile is the first "mobile" number and Phone the
            // first "home" or "work" one. Birthdays are written as "Text - Y.M.D" without zero
            // padding. ChangeDate is the latest UpdateTime among the metadata sources. Obs keeps
            // only plain-text biographies.
            var cc = new CommonContact
            {
                Id = gc.ResourceName,
                Fname = gc.Names?.FirstOrDefault(x => x.Metadata.Primary == true)?.GivenName,
                Lname = gc.Names?.FirstOrDefault(x => x.Metadata.Primary == true)?.FamilyName,
                Nick = gc.Nicknames?.FirstOrDefault(x => x.Metadata.Primary == true)?.Value,
                Web = gc.Urls?.FirstOrDefault(x=>!googlePlusUrl.IsMatch(x.Value))?.Value,
                Email = gc.EmailAddresses?.FirstOrDefault(x => x.Metadata.Primary == true)?.Value,
                Mobile = FormatPhone(gc.PhoneNumbers?.FirstOrDefault(x => x.Type == "mobile")?.Value),
                Phone = FormatPhone(gc.PhoneNumbers?.FirstOrDefault(x => x.Type == "home" || x.Type == "work")?.Value),
                Street = prefAddr?.StreetAddress,
                City = prefAddr?.City,
                Region = prefAddr?.Region,
                Country = prefAddr?.Country,
                PostalCode = prefAddr?.PostalCode,
                DigitalIds = StringOps.Join(gc.ImClients?.Select(x => (x.FormattedProtocol + " " + x.Username).Trim())),
                ImportantDates = StringOps.Join(gc.Birthdays?.Select(x =>
                    string.Format("{0} - {1}.{2}.{3}", x.Text, x.Date.Year, x.Date.Month, x.Date.Day).Trim())),
                Occupations = StringOps.Join(gc.Occupations?.Select(x => x.Value)),
                Organizations = StringOps.Join(gc.Organizations?.Select(x => x.Name)),
                Active = !(gc.Metadata.Deleted == true),
                ChangeDate = (DateTime?)gc.Metadata.Sources?.Max(x => x.UpdateTime),
                Obs = StringOps.Join(gc.Biographies?.Where(x => x.ContentType == "TEXT_PLAIN").Select(x => StringOps.FixLineEnding(x.Value)))
            };
            // Uses the first character of each name, e.g. "Ada" and "Lovelace" give "AL". A null
            // name contributes nothing, so a missing Lname gives "A".
            cc.Initials = string.Format("{0}{1}", cc.Fname?.FirstOrDefault(), cc.Lname?.FirstOrDefault());
            // All addresses except the one equal to Email. When Email is null, every address lands
            // here.
            StringOps.AddRange(cc.OtherEmails, gc.EmailAddresses?.Where(x => x.Value != cc.Email).Select(x => x.Value));
            // Every number is formatted before filtering, so equality with Mobile and Phone is
            // checked on digits only. When there is no mobile, Mobile is "", which also drops
            // numbers that format to empty. Distinct removes repeats, e.g. "+1 555" and "001555"
            // collapse into one.
            var otherPhones = gc.PhoneNumbers?.Select(x => FormatPhone(x.Value)).ToList()?.Where(x => x != cc.Mobile && x != cc.Phone).Distinct();
            StringOps.AddRange(cc.OtherPhones, otherPhones);
            // Only UTC values are shifted, so a ChangeDate of unspecified or local kind is kept as
            // it is.
            if (cc.ChangeDate.HasValue && cc.ChangeDate.Value.Kind == DateTimeKind.Utc)
                cc.ChangeDate = cc.ChangeDate.Value.ToLocalTime();
            return cc;
        }

        // From cloud to common
        public static CommonContact FromCloud(MicrosoftContact mc)
        {
            if (mc == null) return null;
            // The home address wins if it has a street or a city. Otherwise the business address
            // wins on the same test. Otherwise the other address is used, which may be null.
            var prefAddr = !string.IsNullOrEmpty(mc.HomeAddress?.Street) || !string.IsNullOrEmpty(mc.HomeAddress?.City) ? mc.HomeAddress
                : !string.IsNullOrEmpty(mc.BusinessAddress?.Street) || !string.IsNullOrEmpty(mc.BusinessAddress?.City) ? mc.BusinessAddress
                : mc.OtherAddress;
            // Phone falls back to the first business number when there is no home number.
            // CreationDate keeps the offset's clock time, while ChangeDate is converted to local
            // time. Active is always true. The birthday is written as "birthday - yyyy.MM.dd",
            // which the Microsoft writers below read back.
            var cc = new CommonContact
            {
                Id = mc.Id,
                Fname = mc.GivenName,
                Lname = mc.Surname,
                Initials = mc.Initials,
                Nick = mc.NickName,
                Email = mc.EmailAddresses?.FirstOrDefault()?.Address,
                Mobile = FormatPhone(mc.MobilePhone),
                Phone = FormatPhone(mc.HomePhones?.FirstOrDefault() ?? mc.BusinessPhones?.FirstOrDefault()),
                Street = prefAddr?.Street,
                City = prefAddr?.City,
                Region = prefAddr?.State,
                Country = prefAddr?.CountryOrRegion,
                PostalCode = prefAddr?.PostalCode,
                DigitalIds = StringOps.Join(mc.ImAddresses),
                ImportantDates = mc.Birthday.HasValue ? $"birthday - {mc.Birthday.Value:yyyy.MM.dd}" : null,
                Occupations = mc.Profession,
                Organizations = mc.CompanyName,
                Active = true,
                CreationDate = mc.CreatedDateTime?.DateTime,
                ChangeDate = mc.LastModifiedDateTime?.LocalDateTime
            };
            StringOps.AddRange(cc.OtherEmails, mc.EmailAddresses?.Where(x => x.Address != cc.Email).Select(x => x.Address));
            // Home numbers come first, then business numbers, all formatted. The list is built
            // locally so that a null side just contributes nothing.
            var otherPhones = (mc.HomePhones?.Select(FormatPhone)?.ToList() ?? new List<string>());
            StringOps.AddRange(otherPhones, mc.BusinessPhones?.Select(FormatPhone));
            // Same exclusion and de-duplication as the Google reader, so numbers already stored as
            // Mobile or Phone are not repeated.
            StringOps.AddRange(cc.OtherPhones, otherPhones.Where(x => x != cc.Mobile && x != cc.Phone).Distinct());
            return cc;
        }

        // From common to cloud
        public static GoogleContact ToGoogleContact(this CommonContact cc)
        {
            // A new Person with only ResourceName set, so UpdateContact takes its first-metadata
            // branch and builds fresh metadata.
            return cc.UpdateContact(new GoogleContact { ResourceName = cc.Id });
        }

        // From common to cloud, overwrite
        public static GoogleContact UpdateContact(this CommonContact cc, GoogleContact gc)
        {
            // Google source times are stored in UTC. FromCloud turns UTC values back to local
            // time.
            DateTime? changeDate = cc.ChangeDate?.ToUniversalTime();
            // Each branch leaves the first metadata source holding the change date. The branches
            // cover a missing Metadata, a missing Sources list, an empty list, and an existing
            // first source, which is overwritten in place.
            if (gc.Metadata == null)
            {
                gc.Metadata = new Google.Apis.PeopleService.v1.Data.PersonMetadata
                {
                    Deleted = false,
                    Sources = new List<Google.Apis.PeopleService.v1.Data.Source>
                    {
                        new Google.Apis.PeopleService.v1.Data.Source
                        {
                            UpdateTime = changeDate
                        }
                    }
                };
            }
            else if (gc.Metadata.Sources == null)
            {
                gc.Metadata.Sources = new List<Google.Apis.PeopleService.v1.Data.Source>
                {
                    new Google.Apis.PeopleService.v1.Data.Source
                    {
                        UpdateTime = changeDate
                    }
                };
            }
            else
            {
                var source = gc.Metadata.Sources.FirstOrDefault();
                if (source == null)
                {
                    gc.Metadata.Sources.Add(new Google.Apis.PeopleService.v1.Data.Source
                    {
                        UpdateTime = changeDate
                    });
                }
                else
                {
                    source.UpdateTime = changeDate;
                }
            }

            // Names are replaced wholesale, so any extra name entries on an existing Person are
            // dropped.
            gc.Names = new List<Google.Apis.PeopleService.v1.Data.Name>() { new Google.Apis.PeopleService.v1.Data.Name { GivenName = cc.Fname, FamilyName = cc.Lname } };
            gc.Nicknames = string.IsNullOrEmpty(cc.Nick) ? null : new List<Google.Apis.PeopleService.v1.Data.Nickname>() { new Google.Apis.PeopleService.v1.Data.Nickname { Value = cc.Nick } };
            gc.Urls = string.IsNullOrEmpty(cc.Web) ? null : new List<Google.Apis.PeopleService.v1.Data.Url>() { new Google.Apis.PeopleService.v1.Data.Url { Value = cc.Web } };
            // Unlike FromCloud, the address written here carries no primary flag.
            gc.Addresses = !cc.HasAddress ? null : new List<Google.Apis.PeopleService.v1.Data.Address>() { new Google.Apis.PeopleService.v1.Data.Address { StreetAddress = cc.Street, City = cc.City, Region = cc.Region, Country = cc.Country, PostalCode = cc.PostalCode } };

            var emails = new List<Google.Apis.PeopleService.v1.Data.EmailAddress>();
            // Only the first email added is flagged primary: the main Email if present, else the
            // first of OtherEmails.
            bool primary = true;
            if (!string.IsNullOrEmpty(cc.Email))
            {
                emails.Add(new Google.Apis.PeopleService.v1.Data.EmailAddress { Value = cc.Email, Metadata = new Google.Apis.PeopleService.v1.Data.FieldMetadata { Primary = primary } });
                primary = false;
            }
            foreach (string email in cc.OtherEmails)
            {
                emails.Add(new Google.Apis.PeopleService.v1.Data.EmailAddress { Value = email, Metadata = new Google.Apis.PeopleService.v1.Data.FieldMetadata { Primary = primary } });
                primary = false;
            }
            // An empty list becomes null, so the field is cleared rather than set to an empty
            // collection.
            gc.EmailAddresses = emails.Any() ? emails : null;

            var phones = new List<Google.Apis.PeopleService.v1.Data.PhoneNumber>();
            // Reset for phones, so the first of Mobile, Phone, then OtherPhones is the primary
            // number. Their types are "mobile", "home" and "other"; FromCloud reads the first two
            // back as Mobile and Phone.
            primary = true;
            if (!string.IsNullOrEmpty(cc.Mobile))
            {
                phones.Add(new Google.Apis.PeopleService.v1.Data.PhoneNumber { Value = cc.Mobile, Type = "mobile", Metadata = new Google.Apis.PeopleService.v1.Data.FieldMetadata { Primary = primary } });
                primary = false;
            }
            if (!string.IsNullOrEmpty(cc.Phone))
            {
                phones.Add(new Google.Apis.PeopleService.v1.Data.PhoneNumber { Value = cc.Phone, Type = "home", Metadata = new Google.Apis.PeopleService.v1.Data.FieldMetadata { Primary = primary } });
                primary = false;
            }
            foreach (string value in cc.OtherPhones)
            {
                phones.Add(new Google.Apis.PeopleService.v1.Data.PhoneNumber { Value = value, Type = "other", Metadata = new Google.Apis.PeopleService.v1.Data.FieldMetadata { Primary = primary } });
                primary = false;
            }
            gc.PhoneNumbers = phones.Any() ? phones : null;

            // Always rebuilt from DigitalIds, so existing IM entries are discarded even when
            // DigitalIds is empty.
            gc.ImClients = null;
            if (!string.IsNullOrEmpty(cc.DigitalIds))
            {
                string[] digIds = StringOps.Split(cc.DigitalIds);
                if (digIds.Any())
                {
                    gc.ImClients = new List<Google.Apis.PeopleService.v1.Data.ImClient>();
                    // Group 1 is greedy, so the split falls at the last run of whitespace, e.g.
                    // "skype jdoe" -> Protocol "skype", Username "jdoe". This mirrors FromCloud,
                    // which joins protocol and username with a space.
                    var parser = new Regex(@"^(.+)\s+[:\-=]?\s*(.+)$");
                    foreach (string did in digIds)
                    {
                        Match match = parser.Match(did);
                        if (match.Success)
                        {
                            gc.ImClients.Add(new Google.Apis.PeopleService.v1.Data.ImClient
                            {
                                Protocol = match.Groups[1].Value,
                                Username = match.Groups[2].Value
                            });
                        }
                        else
                        {
                            // A value without inner whitespace has no protocol and goes whole into
                            // Username.
                            gc.ImClients.Add(new Google.Apis.PeopleService.v1.Data.ImClient { Username = did });
                        }
                    }
                }
            }
            gc.Birthdays = null;
            if (!string.IsNullOrEmpty(cc.ImportantDates))
            {
                // Group 1 is lazy and group 2 must end the entry, so "birthday - 1990.3.7" gives
                // Text "birthday" and the date text "1990.3.7", as FromCloud writes it.
                var parser = new Regex(@"^(.+?)\s+[:\-=]?\s*([\d\-\.:]+)$");
                var birthdays = new List<Google.Apis.PeopleService.v1.Data.Birthday>();
                string[] dates = StringOps.Split(cc.ImportantDates);
                foreach (string d in dates)
                {
                    Match match = parser.Match(d);
                    // The date text is parsed with DateTime.TryParse under the current culture.
                    if (match.Success && DateTime.TryParse(match.Groups[2].Value, out DateTime date))
                    {
                        birthdays.Add(new Google.Apis.PeopleService.v1.Data.Birthday { Date = new Google.Apis.PeopleService.v1.Data.Date { Year = date.Year, Month = date.Month, Day = date.Day }, Text = match.Groups[1].Value });
                    }
                    else if (DateTime.TryParse(d, out date))
                    {
                        birthdays.Add(new Google.Apis.PeopleService.v1.Data.Birthday { Date = new Google.Apis.PeopleService.v1.Data.Date { Year = date.Year, Month = date.Month, Day = date.Day } });
                    }
                }
                // Birthdays stay null unless at least one entry parsed.
                if (birthdays.Any())
                {
                    gc.Birthdays = birthdays;
                }
            }
            // Each joined occupation or organization becomes its own entry, so the Join used by
            // FromCloud and this Split round-trip as lists.
            gc.Occupations = !string.IsNullOrEmpty(cc.Occupations) ? StringOps.Split(cc.Occupations).Select(x => new Google.Apis.PeopleService.v1.Data.Occupation { Value = x }).ToList() : null;
            gc.Organizations = !string.IsNullOrEmpty(cc.Organizations) ? StringOps.Split(cc.Organizations).Select(x => new Google.Apis.PeopleService.v1.Data.Organization { Name = x }).ToList() : null;
            if (string.IsNullOrEmpty(cc.Obs))
            {
                gc.Biographies = null;
            }
            else
            {
                if (gc.Biographies == null) gc.Biographies = new List<Google.Apis.PeopleService.v1.Data.Biography>();
                // An existing biography is kept untouched if any entry already equals Obs,
                // ignoring line endings. Only when none does is the whole list replaced by a
                // single plain-text entry.
                if (gc.Biographies.All(x => !StringOps.EqualsIgnoringLineEnding(x.Value, cc.Obs)))
                {
                    gc.Biographies.Clear();
                    gc.Biographies.Add(new Google.Apis.PeopleService.v1.Data.Biography { ContentType = "TEXT_PLAIN", Value = cc.Obs });
                }
            }
            return gc;
        }

        // From common to Microsoft
        public static MicrosoftContact ToMicrosoftContact(this CommonContact cc)
        {
            // true copies CreationDate, which is only wanted when the Graph contact is new.
            return cc.UpdateContact(new MicrosoftContact { Id = cc.Id }, true);
        }

        // From common to Microsoft, overwrite
        public static MicrosoftContact UpdateContact(this CommonContact cc, MicrosoftContact mc, bool setCreationDate = false)
        {
            mc.GivenName = cc.Fname;
            mc.Surname = cc.Lname;
            mc.Initials = cc.Initials;
            mc.NickName = cc.Nick;
            mc.MobilePhone = cc.Mobile;
            // The address always goes to HomeAddress, whichever address FromCloud read it from.
            // Business and other addresses are left as they are.
            mc.HomeAddress = cc.HasAddress ? new Microsoft.Graph.PhysicalAddress
            {
                Street = cc.Street,
                City = cc.City,
                State = cc.Region,
                CountryOrRegion = cc.Country,
                PostalCode = cc.PostalCode,
            } : null;
            // DigitalIds is split back into the list that FromCloud joined.
            mc.ImAddresses = StringOps.Split(cc.DigitalIds);
            mc.Profession = cc.Occupations;
            mc.CompanyName = cc.Organizations;
            if (setCreationDate) mc.CreatedDateTime = cc.CreationDate;
            // Assigns a DateTime? to a DateTimeOffset? through the implicit conversion, which
            // takes the value's Kind into account.
            mc.LastModifiedDateTime = cc.ChangeDate;
            // The main Email goes first so that FromCloud, which takes the first address, reads it
            // back as Email.
            var emails = new List<Microsoft.Graph.EmailAddress>();
            if (!string.IsNullOrEmpty(cc.Email))
            {
                emails.Add(new Microsoft.Graph.EmailAddress { Address = cc.Email });
            }
            foreach (string email in cc.OtherEmails)
            {
                emails.Add(new Microsoft.Graph.EmailAddress { Address = email });
            }
            mc.EmailAddresses = emails.Any() ? emails : null;
            // Only Phone and OtherPhones are written, all into HomePhones with Phone first. Mobile
            // has its own field and BusinessPhones is not touched.
            var phones = new List<string>();
            if (!string.IsNullOrEmpty(cc.Phone))
            {
                phones.Add(cc.Phone);
            }
            foreach (string phone in cc.OtherPhones)
            {
                phones.Add(phone);
            }
            mc.HomePhones = phones.Any() ? phones : null;
            // Cleared first, so an empty or unparseable ImportantDates removes any existing
            // birthday.
            mc.Birthday = null;
            if (!string.IsNullOrEmpty(cc.ImportantDates))
            {
                string[] dates = StringOps.Split(cc.ImportantDates);
                // With a single entry, the first run starting with a digit is taken whatever the
                // label, e.g. "birthday - 1990.03.07" -> "1990.03.07".
                if (dates.Length == 1)
                {
                    Match match = Regex.Match(cc.ImportantDates, @"(\d[\d\-\.:]*)");
                    if (match.Success && DateTime.TryParse(match.Groups[1].Value, out DateTime date))
                    {
                        mc.Birthday = date;
                    }
                }
                else
                {
                    // With several entries, only those mentioning "birthday" (case-insensitive)
                    // and ending in a date count. The loop keeps overwriting, so the last such
                    // entry wins.
                    var parser = new Regex(@"^.*birthday.*\s+[:\-=]?\s*([\d\-\.:]+)$", RegexOptions.IgnoreCase);
                    foreach (string d in dates)
                    {
                        Match match = parser.Match(d);
                        if (match.Success && DateTime.TryParse(match.Groups[1].Value, out DateTime date))
                        {
                            mc.Birthday = date;
                        }
                    }
                }
            }
            return mc;
        }

        // From common to Microsoft, patch
        public static MicrosoftContact CreateContactPatch(this CommonContact cc, MicrosoftContact mc)
        {
            // A fresh contact in which only differing fields are set. Unchanged fields stay null
            // and are left out of the update.
            var patch = new MicrosoftContact();
            if (!StringOps.SameString(cc.Fname, mc.GivenName))
            {
                patch.GivenName = cc.Fname;
            }
            if (!StringOps.SameString(cc.Lname, mc.Surname))
            {
                patch.Surname = cc.Lname;
            }
            if (!StringOps.SameString(cc.Initials, mc.Initials))
            {
                patch.Initials = cc.Initials;
            }
            if (!StringOps.SameString(cc.Nick, mc.NickName))
            {
                patch.NickName = cc.Nick;
            }
            if (!StringOps.SameString(cc.Mobile, mc.MobilePhone))
            {
                patch.MobilePhone = cc.Mobile;
            }
            // Compared only against HomeAddress, the field UpdateContact writes. If any part
            // differs, the whole address is sent, or null when the common contact has no address.
            if (!StringOps.SameString(cc.Street, mc.HomeAddress?.Street) || !StringOps.SameString(cc.City, mc.HomeAddress?.City) ||
                !StringOps.SameString(cc.Region, mc.HomeAddress?.State) || !StringOps.SameString(cc.Country, mc.HomeAddress?.CountryOrRegion) ||
                !StringOps.SameString(cc.PostalCode, mc.HomeAddress?.PostalCode))
            {
                patch.HomeAddress = cc.HasAddress ? new Microsoft.Graph.PhysicalAddress
                {
                    Street = cc.Street,
                    City = cc.City,
                    State = cc.Region,
                    CountryOrRegion = cc.Country,
                    PostalCode = cc.PostalCode,
                } : null;
            }
            // Joins the Graph list before comparing, so order and content both have to match the
            // common string.
            if (!StringOps.SameString(cc.DigitalIds, StringOps.Join(mc.ImAddresses)))
            {
                patch.ImAddresses = StringOps.Split(cc.DigitalIds);
            }
            if (!StringOps.SameString(cc.Occupations, mc.Profession))
            {
                patch.Profession = cc.Occupations;
            }
            if (!StringOps.SameString(cc.Organizations, mc.CompanyName))
            {
                patch.CompanyName = cc.Organizations;
            }
            // Compares DateTime? with DateTimeOffset? through the implicit conversion, so equal
            // instants in different representations still count as equal.
            if (cc.ChangeDate != mc.LastModifiedDateTime)
            {
                patch.LastModifiedDateTime = cc.ChangeDate;
            }
            // The main email is added as "" when missing, so an empty Email doesn't count as a
            // change by itself.
            if (!StringOps.SameContents(cc.OtherEmails.Union(new[] { cc.Email ?? "" }), mc.EmailAddresses?.Select(x => x.Address)))
            {
                var emails = new List<Microsoft.Graph.EmailAddress>();
                if (!string.IsNullOrEmpty(cc.Email))
                {
                    emails.Add(new Microsoft.Graph.EmailAddress { Address = cc.Email });
                }
                foreach (string email in cc.OtherEmails)
                {
                    emails.Add(new Microsoft.Graph.EmailAddress { Address = email });
                }
                patch.EmailAddresses = emails.Any() ? emails : null;
            }
            // Mirrors the email check: Phone is added as "" when missing and the union is compared
            // with HomePhones using SameContents.
            if (!StringOps.SameContents(cc.OtherPhones.Union(new[] { cc.Phone ?? "" }), mc.HomePhones))
            {
                var phones = new List<string>();
                if (!string.IsNullOrEmpty(cc.Phone))
                {
                    phones.Add(cc.Phone);
                }
                foreach (string phone in cc.OtherPhones)
                {
                    phones.Add(phone);
                }
                patch.HomePhones = phones.Any() ? phones : null;
            }
            if (string.IsNullOrEmpty(cc.ImportantDates))
            {
                // patch is new, so patch.Birthday is always null here.
                if (patch.Birthday.HasValue) patch.Birthday = null;
            }
            else
            {
                // Extracted by the same two rules as UpdateContact: the first digit run for a
                // single entry, else the last "birthday" entry.
                DateTime? birthday = null;
                string[] dates = StringOps.Split(cc.ImportantDates);
                if (dates.Length == 1)
                {
                    Match match = Regex.Match(cc.ImportantDates, @"(\d[\d\-\.:]*)");
                    if (match.Success && DateTime.TryParse(match.Groups[1].Value, out DateTime date))
                    {
                        birthday = date;
                    }
                }
                else
                {
                    var parser = new Regex(@"^.*birthday.*\s+[:\-=]?\s*([\d\-\.:]+)$", RegexOptions.IgnoreCase);
                    foreach (string d in dates)
                    {
                        Match match = parser.Match(d);
                        if (match.Success && DateTime.TryParse(match.Groups[1].Value, out DateTime date))
                        {
                            birthday = date;
                        }
                    }
                }
                // Only the calendar day is compared, so a differing time of day alone does not
                // produce a patch. If no date was extracted, nothing is sent.
                if (birthday.HasValue && mc.Birthday?.Date != birthday.Value.Date)
                {
                    patch.Birthday = birthday.Value;
                }
            }
            return patch;
        }

        // From cloud to common
        public static CommonCalendar FromCloud(GoogleCalendar c)
        {
            if (c == null) return null;
            // Summary becomes Name; the other fields copy across under their own names.
            return new CommonCalendar
            {
                Description = c.Description,
                Id = c.Id,
                Kind = c.Kind,
                Location = c.Location,
                Name = c.Summary,
                TimeZone = c.TimeZone
            };
        }

        // From cloud to common
        public static CommonCalendar FromCloud(MicrosoftCalendar c)
        {
            if (c == null) return null;
            // Graph calendars carry only Id and Name here, so Description, Location, Kind and
            // TimeZone stay unset.
            return new CommonCalendar
            {
                Id = c.Id,
                Name = c.Name,
            };
        }

        // From common to cloud
        public static GoogleCalendar ToGoogleCalendar(this CommonCalendar cc)
        {
            // No Id is set, so the result describes a calendar to create rather than one to
            // update.
            return new GoogleCalendar
            {
                Summary = cc.Name,
                Description = cc.Description,
                Kind = cc.Kind,
                Location = cc.Location,
                TimeZone = cc.TimeZone
            };
        }

        // From common to cloud
        public static MicrosoftCalendar ToMicrosoftCalendar(this CommonCalendar cc)
        {
            return new MicrosoftCalendar
            {
                Name = cc.Name
            };
        }

        // From cloud to common
        public static CommonEvent FromCloud(GoogleEvent ge)
        {
            if (ge == null) return null;
            // A fresh parser is created on each call and used for the one recurrence.
            var rParser = new CalendarRecurrenceParser();
            // An all-day event has only Start.Date, which is parsed into StartDate. CreationDate
            // falls back to the current time. AlarmLeadTime is 0 when default reminders are used,
            // otherwise the largest override in minutes, or null when there are no overrides.
            var ce = new CommonEvent
            {
                Id = ge.Id,
                StartDate = ge.Start.DateTime ?? DateTime.Parse(ge.Start.Date),
                CreationDate = ge.Created ?? DateTime.Now,
                AllDay = ge.Start.DateTime == null,
                Name = ge.Summary,
                ChangeDate = ge.Updated,
                Obs = ge.Description,
                Kind = ge.Kind,
                Location = ge.Location,
                Source = ge.Source?.Url ?? ge.Source?.Title,
                Status = ge.Status,
                Url = ge.HtmlLink,
                Importance = Importance.Normal,
                Frequency = rParser.Parse(ge.Recurrence),
                AlarmLeadTime = ge.Reminders.UseDefault == true ? 0 : ge.Reminders.Overrides?.Select(x => x.Minutes).Max()
            };
            // EndDate stays unset when the event says its end time is unspecified.
            if (ge.EndTimeUnspecified != true)
            {
                ce.EndDate = ge.End.DateTime ?? DateTime.Parse(ge.End.Date);
            }
            return ce;
        }

        // From cloud to common
        public static CommonEvent FromCloud(MicrosoftEvent me)
        {
            if (me == null) return null;
            var rParser = new CalendarRecurrenceParser();
            // Graph times arrive as strings and are parsed. CreationDate falls back to the
            // original start and then the start, and ChangeDate falls back to the start. Location
            // prefers the joined postal address over the display name. Importance is parsed
            // case-insensitively from the enum name, defaulting to "Normal".
            return new CommonEvent
            {
                Id = me.Id,
                StartDate = DateTime.Parse(me.Start.DateTime),
                CreationDate = me.CreatedDateTime?.DateTime ?? me.OriginalStart?.DateTime ?? DateTime.Parse(me.Start.DateTime),
                AllDay = me.IsAllDay ?? false,
                Name = me.Subject,
                Obs = me.Body.Content,
                ChangeDate = me.LastModifiedDateTime?.DateTime ?? DateTime.Parse(me.Start.DateTime),
                Kind = me.Type?.ToString(),
                Location = JoinAddress(me.Location?.Address) ?? me.Location?.DisplayName,
                Status = me.ShowAs?.ToString(),
                Url = me.WebLink,
                Importance = (Importance)Enum.Parse(typeof(Importance), me.Importance?.ToString() ?? "Normal", true),
                Frequency = rParser.Parse(me.Recurrence?.Pattern),
                EndDate = DateTime.Parse(me.End.DateTime)
            };
        }

        // From common to cloud
        public static GoogleEvent ToGoogleEvent(this CommonEvent ce)
        {
            // true copies CreationDate into Created, which is only wanted for a new event.
            return ce.UpdateEvent(new GoogleEvent { Id = ce.Id }, true);
        }

        // From common to cloud, overwrite
        public static GoogleEvent UpdateEvent(this CommonEvent ce, GoogleEvent ge, bool setCreationDate = false)
        {
            var timezoneMap = new TimezoneMap();
            ge.Summary = ce.Name;
            ge.Description = ce.Obs;
            ge.Updated = ce.ChangeDate;
            if (setCreationDate) ge.Created = ce.CreationDate;
            // Start and End are replaced each time, so values left over from an earlier all-day or
            // timed state do not linger.
            ge.Start = new Google.Apis.Calendar.v3.Data.EventDateTime();
            ge.End = new Google.Apis.Calendar.v3.Data.EventDateTime();
            ge.Kind = ce.Kind;
            ge.Location = ce.Location;
            // Only Title is written, while FromCloud prefers Url, so a source URL read from Google
            // comes back as the title.
            ge.Source = new Google.Apis.Calendar.v3.Data.Event.SourceData { Title = ce.Source };
            ge.Status = ce.Status;
            ge.HtmlLink = ce.Url;
            if (ce.AllDay)
            {
                // The end date is exclusive: EndDate when it is after the start day, else the next day.
                ge.Start.Date = ce.StartDate.ToString("yyyy-MM-dd");
                ge.End.Date = (ce.EndDate?.Date > ce.StartDate.Date ? ce.EndDate.Value : ce.StartDate.AddDays(1)).ToString("yyyy-MM-dd");
                ge.Start.DateTime = null;
                ge.End.DateTime = null;
            }
            else
            {
                ge.Start.DateTime = ce.StartDate;
                ge.End.DateTime = ce.EndDate;
                // The event's zone comes from the machine's local zone, mapped from its Windows
                // id to IANA with the "001" default territory (an IANA id off Windows is kept).
                ge.Start.TimeZone = ge.End.TimeZone = timezoneMap.WindowsToIana(TimeZoneInfo.Local.Id, "001");
                ge.Start.Date = ge.End.Date = null;
            }
            ge.Recurrence = null;
            // Only patterns that the parser can render as one rule are written. OneTime,
            // CustomFrequency and MultipleItems leave Recurrence null.
            if (ce.Frequency.Recurrence != RecurrenceType.OneTime && ce.Frequency.Recurrence != RecurrenceType.CustomFrequency &&
                ce.Frequency.Recurrence != RecurrenceType.MultipleItems)
            {
                var rParser = new CalendarRecurrenceParser();
                ge.Recurrence = new List<string> { rParser.ToString(ce.Frequency) };
            }
            // Mirrors FromCloud: 0 means the calendar's default reminders, and a positive value
            // becomes a single override.
            if (ce.AlarmLeadTime.HasValue)
            {
                if (ce.AlarmLeadTime.Value == 0)
                {
                    ge.Reminders = new Google.Apis.Calendar.v3.Data.Event.RemindersData
                    {
                        UseDefault = true
                    };
                }
                else
                {
                    ge.Reminders = new Google.Apis.Calendar.v3.Data.Event.RemindersData
                    {
                        UseDefault = false,
                        Overrides = new List<Google.Apis.Calendar.v3.Data.EventReminder>
                        {
                            new Google.Apis.Calendar.v3.Data.EventReminder { Minutes = Math.Min(ce.AlarmLeadTime.Value, 40320) }
                        }
                    };
                }
            }
            else
            {
                // A null lead time turns reminders off: defaults are disabled and the override
                // list is empty.
                ge.Reminders = new Google.Apis.Calendar.v3.Data.Event.RemindersData
                {
                    UseDefault = false,
                    Overrides = new List<Google.Apis.Calendar.v3.Data.EventReminder>()
                };
            }
            return ge;
        }

        // From common to cloud
        public static GoogleMessage ToGoogleMessage(this CommonMailMessage cmm)
        {
            // The whole message goes in the Raw field as the text that ToEncodedString produces.
            return new GoogleMessage
            {
                Raw = cmm.ToEncodedString()
            };
        }

        // From common to cloud
        public static MicrosoftMessage ToMicrosoftMessage(this CommonMailMessage cmm)
        {
            var to = CommonMailMessage.Split(cmm.To);
            // Graph needs at least one recipient, so an empty To fails before any attachment file
            // is read.
            if (to.Any() == false) throw new ArgumentException("To must be set");
            var attachments = new Microsoft.Graph.MessageAttachmentsCollectionPage();
            // Plain attachments get a generated content id.
            foreach (string att in cmm.Attachments)
            {
                attachments.Add(CreateAttachmentItem(att, null));
            }
            foreach (var res in cmm.Resources)
            {
                // Each resource is keyed by its content id and points to a file path, so the HTML
                // body can refer to it by that id.
                attachments.Add(CreateAttachmentItem(res.Value, res.Key));
            }
            // The HTML body is used when present; otherwise the plain Body is sent as text.
            Microsoft.Graph.ItemBody body = string.IsNullOrEmpty(cmm.HtmlBody) ? new Microsoft.Graph.ItemBody
            {
                Content = cmm.Body,
                ContentType = Microsoft.Graph.BodyType.Text
            } : new Microsoft.Graph.ItemBody
            {
                Content = cmm.HtmlBody,
                ContentType = Microsoft.Graph.BodyType.Html
            };
            var retVal = new MicrosoftMessage
            {
                Body = body,
                Subject = cmm.Subject,
                ToRecipients = to.Select(x => new Microsoft.Graph.Recipient { EmailAddress = new Microsoft.Graph.EmailAddress { Address = x } }).ToList(),
            };
            // Attachments are set only when there are any, so a message without files sends no
            // attachment collection.
            if (attachments.Any()) retVal.Attachments = attachments;
            // Cc and Bcc are always set, as empty lists when nothing is given.
            retVal.CcRecipients = CommonMailMessage.Split(cmm.Cc).Select(x => new Microsoft.Graph.Recipient { EmailAddress = new Microsoft.Graph.EmailAddress { Address = x } }).ToList();
            retVal.BccRecipients = CommonMailMessage.Split(cmm.Bcc).Select(x => new Microsoft.Graph.Recipient { EmailAddress = new Microsoft.Graph.EmailAddress { Address = x } }).ToList();
            return retVal;
        }
    }
}
