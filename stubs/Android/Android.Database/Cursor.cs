// Plain stand-in of the Android API (Android.Database cursors) for this build.
using System;
using System.Collections.Generic;

namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject
    {
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<object[]> rows = new List<object[]>();

        public MatrixCursor(string[] columnNames)
        {
            columns = columnNames;
        }

        public void AddRow(object[] columnValues) => rows.Add(columnValues);
        int position = -1;
        public bool MoveToNext() => ++position < rows.Count;
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
        /// <summary>
        /// Before the first MoveToNext this throws ArgumentOutOfRangeException, where Android
        /// throws CursorIndexOutOfBoundsException.
        /// </summary>
        public string GetString(int columnIndex) => rows[position][columnIndex]?.ToString();
        public long GetLong(int columnIndex) => Convert.ToInt64(rows[position][columnIndex] ?? 0L);
    }
}
