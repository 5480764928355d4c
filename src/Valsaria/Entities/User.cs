/*
 * User record implementing IEntity. Its fields are split into fixed identity data and data that
 * may change, such as the image and profile links and the language.
 */
using System;
using Newtonsoft.Json;
using Valsaria.Entities.Core;

namespace Valsaria.Entities
{
    public class User : IEntity
    {
        #region Properties related to static data

        public string Id { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }


        public string Nickname { get; set; }

        public string Email { get; set; }

        public Gender Gender { get; set; }


        #endregion Properties related to static data

        #region Properties which may vary

        public Uri ImageUri { get; set; }

        public Uri ProfileUri { get; set; }

        public string Language { get; set; }

        #endregion Properties which may vary
    }
}
