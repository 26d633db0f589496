/*
 * Moves rows saved in the older OilsItem table into the StrainsModel table on the same connection;
 * each store constructor calls it right after creating the new table. Rows whose Shortname already
 * appears in the new table are skipped, and then the old table is dropped. It blocks on every
 * async call, and any exception ends it silently, leaving the old table in place if the drop was
 * not reached.
 */
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using SQLite;

namespace elvotor
{
    public static class DatabaseManagement
    {
        public static void TransferOldData(SQLiteAsyncConnection sqlDatabase)
        {
            try
            {
                //check if old data exist

                var oldData = sqlDatabase.Table<OilsItem>().ToListAsync().Result;
                var newData = sqlDatabase.Table<StrainsModel>().ToListAsync().Result;

                if (oldData.Any())
                {
                    //loop through old data
                    foreach (var strain in oldData)
                    {
                        //check if it doesnt exist in new format
                        if (!newData.Exists(x => x.Shortname == strain.Shortname))
                        {
                            //add to new table
                            sqlDatabase.InsertAsync(OldDataConverter(strain)).Wait();
                        }
                    }
                    //delete old table
                    sqlDatabase.DropTableAsync<OilsItem>().Wait();
                }
            }

            catch { }
        }

        /// <summary>
        /// Copies each OilsItem property onto the StrainsModel property of the same name by
        /// reflection; any failure, such as a name missing from StrainsModel, yields null.
        /// </summary>
        private static StrainsModel OldDataConverter(OilsItem oldModel)
        {
            try
            {
                var newModel = new StrainsModel();

                foreach (var prop in oldModel.GetType().GetProperties())
                {
                    newModel.GetType().GetProperty(prop.Name).SetValue(newModel, prop.GetValue(oldModel));
                }

                return newModel;
            }
            catch
            {
                return null;
            }
        }
    }
}
