/*
 * Maps a user row of tblTuners, keyed by a UUID, with name and e-mail columns tagged by string
 * ids. Create builds a new record with a fresh UUID and the given e-mail. ToString joins the name
 * parts and falls back to the e-mail when all of them are empty.
 */
using System;

using Pritatia.Efi.Database;

namespace Pritatia.Efi
{
    public class Tuner : IDbSingleTableObjectMapping
    {
        /// <summary>
        /// Static, so the table name can be read without an instance; the Table property returns
        /// the same value.
        /// </summary>
        public static readonly string TableSource = "tblTuners";

        public static Tuner Create( string eMail, string compositeName = null )
        {
            // Only Id and eMail are set here; the name fields stay null until they are assigned.
            return new Tuner()
            {
                Id = PritatiaUUID.New(),
                eMail = eMail
            };
        }

        /// <summary>
        /// Placeholder for the Default users id (guid).
        /// </summary>
        public static PritatiaUUID DefaultId = new PritatiaUUID( "436c07a729df480f94584d18ceb56aa8" );

        public string Table
        {
            get
            {
                return Tuner.TableSource;
            }
        }

        public Tuner()
        {
        }

        /// <summary>
        /// Lets a derived type start with a known id, because Id's setter can be reached only
        /// inside this assembly.
        /// </summary>
        protected Tuner( PritatiaUUID id )
        {
            this.Id = id;
        }

        [DbInsertOnlyField(true)]
        [DbFieldName( "uuid" )]
        public PritatiaUUID Id { get; internal set; }

        [PritatiaString( StringIds.Username )]
        [DbFieldName( "username" )]
        public string UserName { get; set; }

        [PritatiaString( StringIds.FirstName )]
        [DbFieldName( "first" )]
        public string First { get; set; }

        [PritatiaString( StringIds.Initial )]
        [DbFieldName( "initials" )]
        public string Initials { get; set; }

        [PritatiaString( StringIds.LastName )]
        [DbFieldName( "last" )]
        public string Last { get; set; }

        [PritatiaString( StringIds.eMail )]
        [DbFieldName( "email" )]
        public string eMail { get; set; }

        public override string ToString()
        {
            // Joins First, Initials and Last with single spaces and skips empty parts: First "A",
            // Initials "B" and a null Last give "A B".
            string username = "";

            if ( !String.IsNullOrEmpty( First ) )
            {
                username = First;
            }

            if ( !String.IsNullOrEmpty(Initials ) )
            {
                if ( !String.IsNullOrEmpty( username ) )
                {
                    username += " ";
                }
                username += Initials;
            }

            if ( !String.IsNullOrEmpty( Last ) )
            {
                if ( !String.IsNullOrEmpty( username ) )
                {
                    username += " ";
                }
                username += Last;
            }

            // With every name part empty, the e-mail is returned as it is, and it may be null.
            if ( String.IsNullOrEmpty( username ) )
            {
                username = eMail;
            }

            return username;
        }
    }
}
