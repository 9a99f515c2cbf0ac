/*
 * The user's profile as UserProfileViewModel reads and saves it. ServiceDate is nullable and is
 * sent as an "o" round-trip string.
 */
using System;

namespace MelveLia.Models
{
    public class UserProfileModel
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public DateTime? ServiceDate { get; set; }
        public string Rank { get; set; }
    }
}
