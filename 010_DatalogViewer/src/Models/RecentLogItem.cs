/*
 * Represents one recently opened log file as a bindable item that round-trips through a
 * pipe-delimited string of five fields: file URI, start and end time, source and notes. FromString
 * reads the fields by the index constants and ToString(true) writes them in the same order.
 * Equality and hashing use only the file URI.
 */
using System;
using System.IO;

using Prism.Mvvm;


namespace DatalogViewer.Models
{
    public class RecentLogItem : BindableBase
    {
        private Uri _fileUri;
        private string _notes;
        private double _startTimeMs;
        private double _endTimeMs;

        /// <summary>
        /// Field positions within the serialized string; they must match the order used by
        /// ToString(true).
        /// </summary>
        private const int FileUriIndex = 0;
        private const int StartTimeIndex = 1;
        private const int EndTimeIndex = 2;
        private const int SourceIndex = 3;
        private const int NotesIndex = 4;

        public static RecentLogItem FromString(string serializedItem)
        {
            RecentLogItem recentItem = null;
            try
            {
                var parts = serializedItem.Split('|');
                recentItem = new RecentLogItem(new Uri(parts[FileUriIndex]));
                recentItem.StartTimeMs = double.Parse(parts[StartTimeIndex]);
                recentItem.EndTimeMs = double.Parse(parts[EndTimeIndex]);
                recentItem.Source = parts[SourceIndex];
                recentItem.Notes = parts[NotesIndex];
            }
            catch (IOException ioe)
            {
                recentItem.Notes = "Error Accessing Data Log";
                recentItem.ToolTip = ioe.Message;
            }
            catch(Exception ex)
            {
                // Rethrows only when construction itself failed; if a later field fails to parse,
                // the partly filled item is returned.
                if(recentItem == null)
                {
                    throw ex;
                }
            }

            return recentItem;
        }

        private RecentLogItem()
        {
        }

        public RecentLogItem(Uri logFile)
        {
            _fileUri = logFile;
            string logName = Path.GetFileName(_fileUri.LocalPath);
            // Strips the extension for display, so "run1.hdl" shows as "run1".
            Name = logName.Replace(".hdl", "");
            FileInfo info = new FileInfo(_fileUri.LocalPath);
            // The "f" format gives the long date with short time in the current culture.
            Date = info.CreationTime.ToString("f");
        }

        public string LocalSource
        {
            get { return _fileUri.LocalPath; }
        }

        public string Date { get; protected set; }
        public string Name { get; protected set; }

        // Mutable
        public string Notes
        {
            get { return _notes; }
            set { SetProperty(ref _notes, value); }
        }

        public string Source { get; set; }

        // Of no interest when persisting to a value.
        public string ToolTip { get; set; }

        public double StartTimeMs
        {
            get { return _startTimeMs; }
            set { SetProperty(ref _startTimeMs, value); }
        }

        public double EndTimeMs
        {
            get { return _endTimeMs; }
            set { SetProperty(ref _endTimeMs, value); }
        }

        public string ToString(bool serialize = false)
        {
            if (!serialize)
            {
                return Name;
            }

            // Name, Date and ToolTip are not written; they are rebuilt from the file when the
            // string is parsed back.
            return string.Format("{0}|{1}|{2}|{3}|{4}", _fileUri, StartTimeMs, EndTimeMs, Source, Notes);
        }


        public static string ToValueFromUri(Uri uri)
        {
            return uri.AbsoluteUri;
        }

        public override int GetHashCode()
        {
            return _fileUri.GetHashCode();
        }

        /// <summary>
        /// Two items for the same file are equal even when their times or notes differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            RecentLogItem other = obj as RecentLogItem;
            if(other == null)
            {
                return false;
            }

            return _fileUri.Equals(other._fileUri);
        }
    }

}
