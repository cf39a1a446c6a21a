/*
 * Describes a user of a firm: names, email, firm id, administrator and invite flags, and roles. It
 * derives a full name and initials from the two name parts.
 */
using System;
using System.Collections.Generic;

namespace Melrivex.Common.DTOs.SmartWorkpapers
{
    public class User
    {
        public Guid Id { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string Email { get; set; }
        public string FullName {
            get
            {
                // Always joins with a space, so a missing surname leaves a trailing space and a
                // missing given name leaves a leading one.
                return $"{GivenName} {Surname}";
            }
        }
        public string Initials
        {
            get
            {
                 // Takes the first character of each non-empty part. Names starting with A and B
                 // give "AB", and an empty surname gives just "A".
                 return $"{(String.IsNullOrEmpty(GivenName) ? String.Empty : GivenName[0].ToString())}{(String.IsNullOrEmpty(Surname) ? String.Empty : Surname[0].ToString())}";
            }
        }
        public Guid? GalsaLiaIdentityUserId { get; set; }
        public Guid FirmId { get; set; }
        public bool Administrator { get; set; }
        public IEnumerable<Role> Roles { get; set; }
        public bool Inactive { get; set; }
        public bool InvitePending { get; set; }
        public bool InviteExpired { get; set; }

        public override string ToString()
        {
            // Returns FullName, so lists and bindings show the joined name.
            return FullName;
        }
    }
}
