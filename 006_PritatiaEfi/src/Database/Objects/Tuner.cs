/*
 * Maps one tuners-table row to an object keyed by a UUID, with name and email columns tagged by
 * string ids. Create makes a tuner with a fresh UUID and only an email, and ToString builds a
 * display name from whichever name parts are filled.
 */
using Pritatia.Efi.Sdk;
using System;
using System.Data.SQLite;

namespace Pritatia.Efi.Database.Objects
{
    public class Tuner : IDbSingleTableObjectMapping
    {
        /// <summary>
        /// Returned by every instance through Table, so Tuners and Owners all map to this one
        /// table.
        /// </summary>
        public static readonly string TableSource = "tblTuners";

        /// <summary>
        /// The constant we should use as the Default for any object that is supposed to have a tuner
        /// associated with it
        /// </summary>
        public static PritatiaUUID DefaultId = new PritatiaUUID("436c07a729df480f94584d18ceb56aa8");
        public string Table => TableSource;

        [DbInsertOnlyField(true)]
        [DbFieldName("uuid")]
        public PritatiaUUID Id {
            get;
            internal set;
        }
        [DbFieldName("first")]
        [PritatiaString(StringIds.FirstName)]
        public string First
        {
            get;
            set;
        }
        [DbFieldName("initials")]
        [PritatiaString(StringIds.MiddleInitial)]
        public string Initials
        {
            get;
            set;
        }
        [DbFieldName("last")]
        [PritatiaString(StringIds.LastName)]
        public string Last
        {
            get;
            set;
        }
        [DbFieldName("email")]
        [PritatiaString(StringIds.EMail)]
        public string eMail
        {
            get;
            set;
        }


        /// <summary>
        /// The identity comes from PritatiaUUID.New(); names stay null, so ToString on the result
        /// returns the email.
        /// </summary>
        public static Tuner Create(string eMail, string compositeName = null)
        {
            return new Tuner() { Id = PritatiaUUID.New(), eMail = eMail};
        }

        /// <summary>
        /// Lets subclasses start from an existing Id, since the Id setter is internal.
        /// </summary>
        protected Tuner(PritatiaUUID id)
        {
            Id = id;
        }

        public Tuner()
        {
        }

        /// <summary>
        /// Example: First "Ann", Initials empty, Last "Lee" gives "Ann Lee"; a space goes only
        /// between non-empty parts.
        /// </summary>
        public override string ToString()
        {
            string fullname = "";
            if (!String.IsNullOrEmpty(First))
            {
                fullname = First;
            }
            if (!String.IsNullOrEmpty(Initials))
            {
                if (!String.IsNullOrEmpty(fullname))
                {
                    fullname += " ";
                }
                fullname += Initials;
            }
            if (!String.IsNullOrEmpty(Last))
            {
                if (!String.IsNullOrEmpty(fullname))
                {
                    fullname += " ";
                }
                fullname += Last;
            }

            // With no name parts the email is returned as is, even when it is null or empty.
            if (String.IsNullOrEmpty(fullname))
            {
                fullname = eMail;
            }

            return fullname;
        }
    }
}
