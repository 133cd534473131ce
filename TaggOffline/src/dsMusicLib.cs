/*
 * A hand-built typed DataSet with three tables: MusicLib holds the songs, and two folder tables
 * share the same three string columns. Each table class overrides GetRowType and
 * NewRowFromBuilder, so that NewRow builds its own row class, whose properties cast the cell
 * values. Reading such a property on a DBNull cell throws InvalidCastException.
 */
using System;
using System.Data;

namespace TaggOffline
{
    /// <summary>
    /// Typed DataSet of the music library. MusicLib holds the columns of the MusicFiles table in
    /// the same order, since MusicExec copies rows by position.
    /// </summary>
    public class dsMusicLib : DataSet
    {
        /// <summary>
        /// The tables are made by the field initializers and join Tables in the constructor, in the
        /// order MusicLib, SearchSelectedFolders, UserSelectedFolders.
        /// </summary>
        public MusicLibDataTable MusicLib = new MusicLibDataTable();
        public SearchSelectedFoldersDataTable SearchSelectedFolders = new SearchSelectedFoldersDataTable();
        public UserSelectedFoldersDataTable UserSelectedFolders = new UserSelectedFoldersDataTable();

        public dsMusicLib()
        {
            DataSetName = "dsMusicLib";
            Tables.Add(MusicLib);
            Tables.Add(SearchSelectedFolders);
            Tables.Add(UserSelectedFolders);
        }

        public class MusicLibDataTable : DataTable
        {
            public MusicLibDataTable() : base("MusicLib")
            {
                // Thirteen columns result, in this order: Active (bool), Album, Artist, BPM
                // (double), then Duration to Usage as strings; BPM is at position 3, and inserting
                // a column shifts every row copied by position.
                Columns.Add("Active", typeof(bool));
                foreach (string name in new string[] { "Album", "Artist" })
                    Columns.Add(name, typeof(string));
                Columns.Add("BPM", typeof(double));
                foreach (string name in new string[] { "Duration", "FileName", "FilePath", "Genre", "ElleliaGenre", "Selected", "Title", "TrackNo", "Usage" })
                    Columns.Add(name, typeof(string));
            }

            /// <summary>
            /// The cast holds because NewRow goes through NewRowFromBuilder below, which always
            /// builds a MusicLibRow.
            /// </summary>
            public MusicLibRow NewMusicLibRow() { return (MusicLibRow)NewRow(); }
            protected override Type GetRowType() { return typeof(MusicLibRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new MusicLibRow(builder); }
        }

        public class MusicLibRow : DataRow
        {
            internal MusicLibRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// No default value is set, so a new row's Active is DBNull until it is assigned, and
            /// reading it before that throws.
            /// </summary>
            public bool Active { get { return (bool)this["Active"]; } set { this["Active"] = value; } }
        }

        public class SearchSelectedFoldersDataTable : FoldersDataTable
        {
            public SearchSelectedFoldersDataTable() : base("SearchSelectedFolders") { }
            public SearchSelectedFoldersRow NewSearchSelectedFoldersRow() { return (SearchSelectedFoldersRow)NewRow(); }
            protected override Type GetRowType() { return typeof(SearchSelectedFoldersRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SearchSelectedFoldersRow(builder); }
        }

        public class UserSelectedFoldersDataTable : FoldersDataTable
        {
            public UserSelectedFoldersDataTable() : base("UserSelectedFolders") { }
            public UserSelectedFoldersRow NewUserSelectedFoldersRow() { return (UserSelectedFoldersRow)NewRow(); }
            protected override Type GetRowType() { return typeof(UserSelectedFoldersRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new UserSelectedFoldersRow(builder); }
        }

        public class FoldersDataTable : DataTable
        {
            /// <summary>
            /// Both folder tables get FolderName, Path and Selected as strings, so Selected holds
            /// text such as "false" and not a bool.
            /// </summary>
            public FoldersDataTable(string tableName) : base(tableName)
            {
                foreach (string name in new string[] { "FolderName", "Path", "Selected" })
                    Columns.Add(name, typeof(string));
            }
        }

        public class SearchSelectedFoldersRow : FoldersRow
        {
            internal SearchSelectedFoldersRow(DataRowBuilder builder) : base(builder) { }
        }

        public class UserSelectedFoldersRow : FoldersRow
        {
            internal UserSelectedFoldersRow(DataRowBuilder builder) : base(builder) { }
        }

        public class FoldersRow : DataRow
        {
            internal FoldersRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// Each property casts the cell to string, so a cell never set (DBNull) throws on read,
            /// while an empty string reads as it is.
            /// </summary>
            public string FolderName { get { return (string)this["FolderName"]; } set { this["FolderName"] = value; } }
            public string Path { get { return (string)this["Path"]; } set { this["Path"] = value; } }
            public string Selected { get { return (string)this["Selected"]; } set { this["Selected"] = value; } }
        }
    }
}
