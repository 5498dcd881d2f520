using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace AppLib
{
    // The app's SQLite database; a connection is opened for each call.
    public class InstituteDal
    {
        readonly string databasePath;

        public InstituteDal(string databasePath)
        {
            this.databasePath = databasePath;
            using (var db = new SQLiteConnection(databasePath))
            {
                db.CreateTable<Post>();
            }
        }

        public List<T> QueryRecords<T>(string sql, params object[] args) where T : new()
        {
            using (var db = new SQLiteConnection(databasePath))
            {
                return db.Query<T>(sql, args);
            }
        }

        // The first row, or a new T when no row matches.
        public T QueryRecord<T>(string sql, params object[] args) where T : new()
        {
            return QueryRecords<T>(sql, args).FirstOrDefault() ?? new T();
        }

        public T ExecuteScalerValue<T>(string sql, params object[] args)
        {
            using (var db = new SQLiteConnection(databasePath))
            {
                return db.ExecuteScalar<T>(sql, args);
            }
        }

        public int Execute(string sql, params object[] args)
        {
            using (var db = new SQLiteConnection(databasePath))
            {
                return db.Execute(sql, args);
            }
        }

        // Inserts the record and returns it with its new ID.
        public T InsertRecord<T>(T record)
        {
            using (var db = new SQLiteConnection(databasePath))
            {
                db.Insert(record);
                return record;
            }
        }
    }
}
