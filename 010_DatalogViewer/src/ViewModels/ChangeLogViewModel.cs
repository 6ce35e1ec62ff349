/*
 * Loads the changelog HTML from a ChangeLog folder under the working directory. It rewrites each
 * matched img tag so its src starts with that folder's absolute path, and keeps the result in
 * ChangelogHtmlString.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Documents;

namespace DatalogViewer.ViewModels
{
    public class ChangeLogViewModel
    {
        public Version Version { get; set; }

        public string ChangelogHtmlString { get; private set; }

        public ChangeLogViewModel()
        {
            var basedir = Path.Combine(Directory.GetCurrentDirectory(), "ChangeLog") + $"{Path.DirectorySeparatorChar}";
            var temp = File.ReadAllText("./ChangeLog/ChangeLog.html");
            var tempints = new List<Match>();
            Regex validImgTag = new Regex("<img.*src=\".*\".*\\/>");
            foreach (Match match in validImgTag.Matches(temp))
            {
                tempints.Add(match);
            }
            // Matches are rewritten from last to first, so inserting the longer path into one tag
            // does not shift the Index of any tag still waiting.
            foreach (var match in tempints.OrderByDescending(match => match.Index))
            {
                string imgTag = temp.Substring(match.Index, match.Length);
                temp = temp.Remove(match.Index, match.Length);
                imgTag = imgTag.Replace("src=\"", "src=\"" + basedir);
                temp = temp.Insert(match.Index, imgTag);
            }
            ChangelogHtmlString = temp;
        }
    }
}
