/*
 * Stores and looks up security objects: rows of db.SecurityObject() identified by a unique string
 * key and carrying a display name and a group. Every operation has two overloads. One opens and
 * disposes its own DbManager. The other runs on a caller's DbManager, so several calls can share
 * one connection, as SecExtract does. Add returns any existing row for the key and Rename updates
 * by key, so calling Add and then Rename gives an insert-or-update.
 */
namespace AAASecurity.Authorization
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BLToolkit.Data;
    using BLToolkit.Data.Linq;

    public class SecObjectManager
    {
        /// <summary>
        /// The private constructor leaves the class as a holder of static methods only.
        /// </summary>
        private SecObjectManager()
        {
        }

        public static SecurityObject Add( string key, string name, string group )
        {
            using( var db = new DbManager() )
            {
                return Add( key, name, group, db );
            }
        }

        public static SecurityObject Add( string key, string name, string group, DbManager db )
        {
            if( string.IsNullOrEmpty( key ) )
                throw new ArgumentException( "ключ не может быть пустым" );

            if( string.IsNullOrEmpty( name ) )
                throw new ArgumentException( "имя не может быть пустым" );

            // A row with the same key is returned unchanged even when its name or group differ, so
            // callers that need the new values must call Rename afterwards.
            var so1 = ( from _ in db.SecurityObject()
                        where _.Key == key
                        select _ ).FirstOrDefault();

            if( so1 != null )
                return so1;

            var so = new SecurityObject
                {
                    Group = group,
                    Name = name,
                    Key = key
                };

            // InsertWithIdentity returns the generated identity as an object, so it is converted
            // through the mapping schema before being stored in Id.
            var number = db.InsertWithIdentity( so );
            so.Id = db.MappingSchema.ConvertToInt32( number );

            return so;
        }

        public static void Rename( string key, string name, string group )
        {
            using( var db = new DbManager() )
            {
                Rename( key, name, group, db );
            }
        }

        /// <summary>
        /// Sets Name and Group on every row with a matching key in one update statement. The
        /// affected-row count is discarded, so an unknown key changes nothing and goes unnoticed.
        /// </summary>
        public static void Rename( string key, string name, string group, DbManager db )
        {
            if( string.IsNullOrEmpty( key ) )
                throw new ArgumentException( "ключ не может быть пустым" );

            if( string.IsNullOrEmpty( name ) )
                throw new ArgumentException( "имя не может быть пустым" );

            ( from _ in db.SecurityObject()
              where _.Key == key
              select _ ).Set( _ => _.Name, () => name ).Set( _ => _.Group, () => group ).Update();
        }

        public static void Delete( SecurityObject obj )
        {
            using( var db = new DbManager() )
            {
                Delete( obj, db );
            }
        }

        /// <summary>
        /// Only obj.Id selects the row; the Key, Name and Group of the passed object play no part.
        /// </summary>
        public static void Delete( SecurityObject obj, DbManager db )
        {
            ( from _ in db.SecurityObject()
              where _.Id == obj.Id
              select _ ).Delete();
        }

        public static List<SecurityObject> GetSecObjects()
        {
            using( var db = new DbManager() )
            {
                return GetSecObjects( db );
            }
        }

        public static List<SecurityObject> GetSecObjects( DbManager db )
        {
            return db.SecurityObject().ToList();
        }

        public static SecurityObject GetByKey( string key )
        {
            using( var db = new DbManager() )
            {
                return GetByKey( key, db );
            }
        }

        /// <summary>
        /// Returns null when no row has the key.
        /// </summary>
        public static SecurityObject GetByKey( string key, DbManager db )
        {
            return ( from _ in db.SecurityObject()
                     where _.Key == key
                     select _ ).FirstOrDefault();
        }
    }
}
