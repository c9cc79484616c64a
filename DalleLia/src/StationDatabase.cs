using System;
using System.IO;
using System.Threading.Tasks;
using SQLite;

namespace DalleLia
{
    /// <summary>
    /// The local SQLite database of stations.
    /// </summary>
    public class StationDatabase
    {
        public static readonly string DatabasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DalleLia.db3");

        private readonly SQLiteAsyncConnection database;

        public StationDatabase()
        {
            database = new SQLiteAsyncConnection(DatabasePath);
            database.CreateTableAsync<Station>().Wait();
        }

        /// <summary>
        /// Inserts a station whose id is 0 and updates one that has an id.
        /// </summary>
        public Task<int> SaveItemAsync(Station item)
        {
            if (item.id != 0)
            {
                return database.UpdateAsync(item);
            }
            return database.InsertAsync(item);
        }
    }
}
