// Stand-in for the host program's API: logging of exceptions and small helpers of its UI
// libraries (not the host's code).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

namespace ABB.Robotics.RobotStudio.Diagnostics
{
    public static class ApplicationLogger
    {
        static readonly HashSet<string> _logged = new HashSet<string>();

        public static void LogException(string text, Exception exception)
        {
            Logger.AddMessage(new LogMessage((string.IsNullOrEmpty(text) ? "" : text + ": ") + exception.Message, LogMessageSeverity.Error));
        }

        public static void LogException(Exception exception) => LogException(null, exception);

        /// <summary>Logs a text and exception only the first time they come.</summary>
        public static void LogExceptionOnce(string text, Exception exception, bool showMessage)
        {
            if (_logged.Add(text + "\n" + exception.GetType() + "\n" + exception.Message))
                LogException(text, exception);
        }
    }
}

namespace RobotStudio.API.Internal
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Makes the collection hold the given items in their order, moving the ones it holds
        /// already; with removeOthers it drops the rest.
        /// </summary>
        public static void SyncFrom<T>(this ObservableCollection<T> collection, IEnumerable<T> items, bool removeOthers)
        {
            List<T> list = items.ToList();
            for (int i = 0; i < list.Count; i++)
            {
                int j = collection.IndexOf(list[i]);
                if (j < 0)
                    collection.Insert(i, list[i]);
                else if (j != i)
                    collection.Move(j, i);
            }
            while (removeOthers && collection.Count > list.Count)
                collection.RemoveAt(collection.Count - 1);
        }
    }
}

namespace RobotStudio.UI.Controls
{
    public static class WinFormsUtils
    {
        /// <summary>Widens the drop-down list to its longest item.</summary>
        public static void AdjustDropDown(ComboBox combo)
        {
            int width = combo.Width;
            foreach (object item in combo.Items)
                width = Math.Max(width, TextRenderer.MeasureText(combo.GetItemText(item), combo.Font).Width + SystemInformation.VerticalScrollBarWidth);
            combo.DropDownWidth = width;
        }
    }
}
