// Plays Windows Media Center's part for the add-in: creates it, shows its branding, hands it a list and launches it.
// example "<list title>" FILE|FOLDER...   or   example --launch (the old entry point's dialog)
using System;
using System.Collections;
using System.IO;
using System.Threading;
using MediaCenter.TSListConverter.AddIn;
using Microsoft.MediaCenter.AddIn;
using Microsoft.MediaCenter.AddIn.ListMaker;

// With --launch as the only argument, the old entry point runs instead. It is initialized with
// empty dictionaries and launched on a fresh host, whose dialog is its only output, and the
// process exits with 0.
if (args.Length == 1 && args[0] == "--launch")
{
    IAddInModule old = new TSListConverterOld();
    old.Initialize(new Hashtable(), new Hashtable());
    ((IAddInEntryPoint)old).Launch(new AddInHost());
    return 0;
}
// Otherwise a title and at least one path are needed. Fewer arguments print the usage to standard
// error and exit with 1.
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: example \"<list title>\" FILE|FOLDER...  |  example --launch");
    return 1;
}

TSListConverter app = new TSListConverter();
app.Initialize(new Hashtable(), new Hashtable());
IBrandInfo brand = app.BrandInfo;
Console.WriteLine("{0}| {1}| buttons: {2}, {3}", brand.PageTitle, brand.ViewListPageTitle, brand.ViewListButtonTitle, brand.SaveListButtonTitle);
Console.WriteLine(brand.CreatePageTitle);
Console.WriteLine("icons: {0}, {1}, {2}", brand.MainIcon, brand.ViewListIcon, brand.StatusBarIcon);

// The title carries the add-in's options (the tests pass titles such as "f1 t0"), and each further
// argument becomes one top-level item.
ListMakerList list = new ListMakerList { ListTitle = args[0] };
foreach (string path in args[1..])
{
    // A folder becomes a Playlist item holding its files. Any other path is taken as one video and
    // must exist, since Video reads its length.
    bool folder = Directory.Exists(path);
    ListMakerItem item = folder ? new ListMakerItem { Filename = path, MediaType = MediaType.Playlist } : Video(path);
    if (folder)
    {
        // Only the folder's direct files are taken, in ordinal order, so uppercase sorts first:
        // files "b" and "B" give "B", then "b".
        string[] files = Directory.GetFiles(path);
        Array.Sort(files, StringComparer.Ordinal);
        foreach (string file in files)
        {
            ListMakerItem child = Video(file);
            item.ChildItems.Add(child);
            // The playlist's size is the sum of its files' sizes, e.g. 1000 and 188 give 1188.
            item.ByteSize += child.ByteSize;
        }
    }
    list.Items.Add(item);
    // ItemAdded sees only top-level items, so a folder counts as one item in the totals printed
    // next.
    app.ItemAdded(item);
}
Console.WriteLine("{0} of {1} items, {2} of {3} bytes", app.ItemUsed, app.ItemCapacity, app.ByteUsed, app.ByteCapacity);

// The completion may arrive after Launch returns, as the tests also assume, so the main thread
// waits on this event, which only the completion handler sets.
ManualResetEvent done = new ManualResetEvent(false);
// The handler leaves e.Cancel false, so Ctrl+C still ends the process after asking the app to
// cancel.
Console.CancelKeyPress += (sender, e) => app.Cancel();
app.Launch(list,
    (sender, e) => Console.WriteLine("progress {0}%", (int)(e.Progress * 100)),
    (sender, e) =>
    {
        // The final figure is read from the app rather than from an event argument. A value of 1.0
        // prints as 100.
        Console.WriteLine("progress {0}%, completed", (int)(app.ProgressPercentage * 100));
        done.Set();
    });
done.WaitOne();
app.Uninitialize();
return 0;

// ByteSize is the file's length when the item is built. FileInfo.Length throws
// FileNotFoundException for a missing file.
static ListMakerItem Video(string path)
{
    return new ListMakerItem { Filename = path, ByteSize = new FileInfo(path).Length, MediaType = MediaType.Video };
}
