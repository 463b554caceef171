/*
 * Opens one shared Realm database for the app's model types through a lazily created singleton,
 * and upgrades stored data when the schema version rises. The private constructor registers the
 * model classes, sets schema version 3 and hooks the migration callback, which Realm runs while
 * opening a file written under an older schema version. Callers reach the open realm through
 * Instance.RealmInstance, or read every Objet record through GetAllObjets.
 */
using System;
using Realms;
using System.Collections.Generic;
using GarroVia.Models;
using GarroVia.Models.Authentication;
using System.Linq;
using Xamarin.Forms;

namespace GarroVia.Services
{
	/// <summary>
	/// RealmDB service.
	/// Ensure that when a change is made to a realm object that it's open across the user session.
	/// </summary >
	public class RealmService
    {
		private static RealmService _Instance;
		public Realm RealmInstance { get; private set; }

		public static RealmService Instance
		{
			get
			{
				// The service, and so the realm, is only built the first time Instance is read.
				if (_Instance == null)
				{
					_Instance = new RealmService();
				}
				return _Instance;
			}
		}

		private RealmService()
		{
            // Register all models
            var models = new List<Type>() {
				typeof(User),
                typeof(Photo),
				typeof(Objet),
				typeof(Location),
				typeof(InsuranceCompany),
				typeof(InsuranceContract),
                typeof(Document),
				typeof(Token),
				typeof(Category),
                typeof(Timestamp),
            };

			// A null path makes Realm use its default database file.
			var config = new RealmConfiguration(null)
			{
                SchemaVersion = 3,
				MigrationCallback = MyMigrationCallback,
				ObjectClasses = models.ToArray()
			};

			RealmInstance = Realm.GetInstance(config);
		}

        public List<Objet> GetAllObjets () => RealmInstance.All<Objet>().ToList();


        /// <summary>
        /// The steps are cumulative: a file at version 1 or below runs both blocks, one at version
        /// 2 runs only the second, and one at version 3 runs neither.
        /// </summary>
        void MyMigrationCallback(Migration migration, ulong oldVersion)
        {
			if (oldVersion <= 1)
			{
                var oldObjets = migration.OldRealm.All("Objet");
                var objets = migration.NewRealm.All<Objet>();
                // Old and new objects are paired by position i, so both collections must list
                // records in the same order.
                for (int i = 0; i < objets.Count(); i++)
                {
                    dynamic old = oldObjets.ElementAt(i);
                    Objet o = objets.ElementAt(i);

                    o.IsMigrated = true; 				// Set migration flag
                    o.CategoryPrefix = Category.PrefixPerLang;

                    // An old record with Type 1 gets five categories with Ids 1 to 5, each named
                    // from the prefix plus its number, such as prefix + " 3" for Id 3.
                    if (old.Type == 1)
                    {
                        // add categories
                        o.Categories.Add(new Category { Id = 1, Name = Category.PrefixPerLang + " 1"});
                        o.Categories.Add(new Category { Id = 2, Name = Category.PrefixPerLang + " 2"});
                        o.Categories.Add(new Category { Id = 3, Name = Category.PrefixPerLang + " 3"});
                        o.Categories.Add(new Category { Id = 4, Name = Category.PrefixPerLang + " 4"});
                        o.Categories.Add(new Category { Id = 5, Name = Category.PrefixPerLang + " 5"});
                    }
                }

                var oldPhotos = migration.OldRealm.All("Photo");
                var photos = migration.NewRealm.All<Photo>();
                for (int i = 0; i < photos.Count(); i++)
                {
                    dynamic old = oldPhotos.ElementAt(i);
                    Photo p = photos.ElementAt(i);

                    p.IsMigrated = true; // Set migration flag

                    // The old string field becomes a number, so "ROOM3" gives 3; any other value
                    // leaves Category null.
                    switch (old.category)
                    {
                        case "ROOM1": p.Category = 1; break;
                        case "ROOM2": p.Category = 2; break;
                        case "ROOM3": p.Category = 3; break;
                        case "ROOM4": p.Category = 4; break;
                        case "ROOM5": p.Category = 5; break;
                        default: p.Category = null; break;
                    }
                }
			}

            if (oldVersion <= 2)
            {
                var objets = migration.NewRealm.All<Objet>();
                foreach (Objet o in objets)
                {
                    // This reads the new realm, so only objects of Type 2 with Goal 1 change, to
                    // Goal 3.
                    if (o.Type == 2 && o.Goal == 1)
                    {
                        o.Goal = 3;
                    }
                }
            }
        }

    }
}
