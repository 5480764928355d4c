/*
 * Plain data holders for a contact card: names, e-mail, organization, photo and title, plus lists
 * of phones and addresses that start empty, so writers can loop over them without null checks.
 */
using System.Collections.Generic;

namespace Prometheus
{
    /// <summary>
    /// The fields of a vCard, as written by VcfFileHelper.
    /// </summary>
    public class VcfContact
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FormattedName { get; set; }
        public string Email { get; set; }
        public string Organization { get; set; }
        public string Photo { get; set; }
        public string Title { get; set; }
        public List<VcfPhone> Phones { get; set; } = new List<VcfPhone>();
        public List<VcfAddress> Addresses { get; set; } = new List<VcfAddress>();
    }

    public class VcfPhone
    {
        public string Number { get; set; }
        public string Type { get; set; }
    }

    public class VcfAddress
    {
        /// <summary>
        /// Written as the street component of an ADR line.
        /// </summary>
        public string Description { get; set; }
        public string Type { get; set; }
    }
}
