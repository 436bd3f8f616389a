// Stand-in for Windows Media Center's add-in SDK (the host program, not rebuilt): only the types and
// members that the add-in and the example program use. HostControl.Dialog writes the dialog to standard output.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.MediaCenter.AddIn
{
    public interface IAddInModule
    {
        void Initialize(IDictionary dictAppInfo, IDictionary dictEntryPoint);
        void Uninitialize();
    }

    public interface IAddInEntryPoint
    {
        void Launch(AddInHost host);
    }

    public class AddInHost
    {
        public HostControl HostControl { get; } = new HostControl();
    }

    public class HostControl
    {
        /// <summary>
        /// The stub only prints the dialog and returns at once: it never waits, never closes it
        /// after the timeout and never invokes closed. Media Center, in contrast, shows the dialog
        /// and calls its closed callback when the dialog is dismissed.
        /// </summary>
        public void Dialog(string text, string caption, object[] buttons, int timeout, bool modal, string imagePath, object closed)
        {
            Console.WriteLine("[{0}] {1} (buttons: {2}; closes after {3} s)", caption, text, string.Join(", ", buttons), timeout);
        }
    }
}

namespace Microsoft.MediaCenter.AddIn.ListMaker
{
    [Flags]
    public enum MediaType
    {
        Audio = 1,
        Video = 2,
        Playlist = 4
    }

    public enum ProgressType
    {
        StatusUpdate
    }

    public enum StatusFormat
    {
        ByteSize
    }

    public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);

    public delegate void CompletionEventHandler(object sender, CompletionEventArgs e);

    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(float progress, TimeSpan timeRemaining, ProgressType progressType)
        {
            Progress = progress;
            TimeRemaining = timeRemaining;
            ProgressType = progressType;
        }

        public float Progress { get; }
        public TimeSpan TimeRemaining { get; }
        public ProgressType ProgressType { get; }
    }

    public class CompletionEventArgs : EventArgs
    {
    }

    public interface IBrandInfo
    {
        string ViewListPageTitle { get; }
        string SaveListButtonTitle { get; }
        string PageTitle { get; }
        string CreatePageTitle { get; }
        string ViewListButtonTitle { get; }
        string ViewListIcon { get; }
        string MainIcon { get; }
        string StatusBarIcon { get; }
    }

    // What Media Center calls on a list-maker app.
    public interface ListMakerApp
    {
        long ByteUsed { get; }
        float ProgressPercentage { get; }
        int ItemUsed { get; }
        void Repeat(ListMakerList lml, ProgressChangedEventHandler pce, CompletionEventHandler ce);
        bool Repeatable { get; }
        bool StatusAsPercentage { get; }
        TimeSpan TimeUsed { get; }
        bool CanProceed { get; }
        IBrandInfo BrandInfo { get; }
        ProgressType ProgressType { get; }
        TimeSpan TimeRemaining { get; }
        void RemoveAllItems();
        void Launch(ListMakerList lml, ProgressChangedEventHandler pce, CompletionEventHandler ce);
        StatusFormat PreferredStatusFormat { get; }
        void ItemRemoved(ListMakerItem item);
        int ItemCapacity { get; }
        bool StatusIsRemaining { get; }
        bool OrderIsImportant { get; }
        MediaType SupportedMediaTypes { get; }
        void ItemAdded(ListMakerItem item);
        TimeSpan TimeCapacity { get; }
        long ByteCapacity { get; }
        void Cancel();
        bool StartOnProceed { get; }
    }

    public class ListMakerList
    {
        public string ListTitle { get; set; }
        public List<ListMakerItem> Items { get; } = new List<ListMakerItem>();
    }

    public class ListMakerItem
    {
        public string Filename { get; set; }
        public long ByteSize { get; set; }
        public MediaType MediaType { get; set; }
        public List<ListMakerItem> ChildItems { get; } = new List<ListMakerItem>();
    }
}
