/*
 * Drives TSListConverter as Media Center would, with the SbeApp stub doing the conversions, and
 * checks branding, item counting, title options, progress and completion. Each test gets its own
 * temporary folder of random files, and standard output is redirected into a StringWriter, then
 * restored along with the folder's deletion in Dispose. Convert launches a list, waits up to 60
 * seconds for the first completion and then 700 ms more so that a duplicate completion is also
 * recorded, and only then uninitializes. Because the stub copies bytes unchanged, AssertConverted
 * checks an output by comparing it with its input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using MediaCenter.TSListConverter.AddIn;
using Microsoft.MediaCenter.AddIn;
using Microsoft.MediaCenter.AddIn.ListMaker;
using Xunit;

// The converter writes to standard output, which the tests read.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TSListConverterTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so no files carry over between tests.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly StringWriter _console = new StringWriter();
    private readonly TextWriter _stdout = Console.Out;

    public TSListConverterTests()
    {
        // Synchronized so that writes from other threads during a conversion cannot corrupt the
        // shared StringWriter.
        Console.SetOut(TextWriter.Synchronized(_console));
    }

    public void Dispose()
    {
        Console.SetOut(_stdout);
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// The content is random so that the byte-for-byte match in AssertConverted means something,
    /// and the returned item claims exactly the size written.
    /// </summary>
    private ListMakerItem Video(string name, int size)
    {
        string path = Path.Combine(_folder, name);
        File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(size));
        return new ListMakerItem { Filename = path, ByteSize = size, MediaType = MediaType.Video };
    }

    private static TSListConverter Initialized()
    {
        TSListConverter app = new TSListConverter();
        app.Initialize(new Hashtable(), new Hashtable());
        return app;
    }

    // Launches the list as Media Center does; returns the progress reported, and the outputs present at each completion.
    private (List<float> Progress, List<int> Completions) Convert(TSListConverter app, string title, params ListMakerItem[] items)
    {
        ListMakerList list = new ListMakerList { ListTitle = title };
        list.Items.AddRange(items);
        List<float> progress = new List<float>();
        List<int> completions = new List<int>();
        app.Launch(list, (sender, e) => progress.Add(e.Progress), (sender, e) =>
        {
            // Inputs are written without an extension, so counting files that have one counts
            // outputs: two converted inputs give 2.
            completions.Add(Directory.GetFiles(_folder).Count(Path.HasExtension));
            progress.Add(app.ProgressPercentage);
        });
        // The wait gives up after 60 s, so a missing completion shows up as an empty list in the
        // asserts rather than as a hang.
        SpinWait.SpinUntil(() => completions.Count > 0, TimeSpan.FromSeconds(60));
        Thread.Sleep(700); // a completion reported too early is followed by another within half a second
        app.Uninitialize();
        return (progress, completions);
    }

    private static void AssertConverted(string input, string extension)
    {
        // The stub names its output after the input plus an extension chosen by FORMAT, so the
        // extension here checks which format the add-in set.
        Assert.Equal(File.ReadAllBytes(input), File.ReadAllBytes(input + extension));
    }

    [Fact]
    public void StartUpBrandsTheAddInAndShutDownClosesTheConverter()
    {
        TSListConverter app = Initialized();
        Assert.IsType<CBrandInfo>(app.BrandInfo);
        // The create-page title is expected to spell out the f and t options with their allowed
        // digits.
        Assert.Contains("f[0|1|2] t[0|1]", app.BrandInfo.CreatePageTitle);
        app.Uninitialize();
        // A second Uninitialize is expected to throw NullReferenceException, which shows that the
        // first one released what Initialize set up.
        Assert.Throws<NullReferenceException>(() => app.Uninitialize());
    }

    [Fact]
    public void BuildingTheListCountsItemsAndBytesAgainstTheFreeSpace()
    {
        TSListConverter app = new TSListConverter();
        ListMakerItem a = Video("a", 1000);
        app.ItemAdded(a);
        app.ItemAdded(Video("b", 300));
        app.ItemRemoved(a);
        // After a is removed only b is left: 300 bytes, one item.
        Assert.Equal((300L, 1), (app.ByteUsed, app.ItemUsed));
        app.RemoveAllItems();
        Assert.Equal((0L, 0), (app.ByteUsed, app.ItemUsed));
        // ByteCapacity should match the root drive's free space within 64 MiB (1 << 26 bytes)
        // either way, leaving room for other disk activity.
        long free = new DriveInfo("/").AvailableFreeSpace;
        Assert.InRange(app.ByteCapacity, free - (1 << 26), free + (1 << 26));
    }

    [Fact]
    public void LaunchConvertsEachFileAndReportsProgressThenOneCompletion()
    {
        ListMakerItem a = Video("a", 1000);
        // 188 bytes is exactly one packet for the stub's converter.
        ListMakerItem b = Video("b", 188);
        (List<float> progress, List<int> completions) = Convert(Initialized(), "f1 t0", a, b);
        AssertConverted(a.Filename, ".mpg");
        AssertConverted(b.Filename, ".mpg");
        // Progress must never go down, and comparing it with a sorted copy exposes any backward
        // step.
        Assert.Equal(progress.OrderBy(p => p), progress);
        Assert.Equal(1.0F, progress.Last());
        // There is exactly one completion, and both outputs already exist when it arrives.
        Assert.Equal(new[] { 2 }, completions);
    }

    [Fact]
    public void CancelClearsTheListAndEndsTheProgress()
    {
        TSListConverter app = Initialized();
        ListMakerList list = new ListMakerList { ListTitle = "" };
        list.Items.AddRange(new[] { Video("a", 1000), Video("b", 1000) });
        app.ItemAdded(list.Items[0]);
        // Null handlers: the converter must run with no one to report to. Only the first item was
        // passed to ItemAdded.
        app.Launch(list, null, null);
        Thread.Sleep(100);
        app.Cancel();
        Thread.Sleep(700); // past the converter's next poll
        // Cancel is expected to clear the counts and set progress to 1.0. The second file must
        // never be started; with no options in the title, its output would end in .dvr-ms.
        Assert.Equal((0L, 0, 1.0F), (app.ByteUsed, app.ItemUsed, app.ProgressPercentage));
        Assert.False(File.Exists(list.Items[1].Filename + ".dvr-ms"));
    }

    [Fact]
    public void OldEntryPointShowsHelloWorld()
    {
        IAddInModule old = new TSListConverterOld();
        old.Initialize(new Hashtable(), new Hashtable());
        ((IAddInEntryPoint)old).Launch(new AddInHost());
        // The stub's Dialog prints the caption in brackets ahead of the text.
        Assert.Contains("[NewUI1] Hello World", _console.ToString());
    }

    [Fact]
    public void TitleOptionsChooseFormatAndTrackAndShowOnlyBesideAValidFormat()
    {
        ListMakerItem a = Video("a", 500);
        // Options are case-insensitive: F2 selects .ts, T1 selects audio track 1, and D is
        // expected to show the converter's window beside a valid format.
        Convert(Initialized(), "D F2 T1", a);
        AssertConverted(a.Filename, ".ts");
        Assert.Contains("(FORMAT=2, AUDIOTRACK=1)", _console.ToString());
        Assert.Contains("window is shown", _console.ToString());

        _console.GetStringBuilder().Clear();
        ListMakerItem b = Video("b", 500);
        // f9 is not a valid format, so FORMAT and AUDIOTRACK stay unset (the stub prints them
        // empty) and the output gets the stub's default .dvr-ms. Here d does not show the window.
        Convert(Initialized(), "d f9", b);
        AssertConverted(b.Filename, ".dvr-ms");
        Assert.Contains("(FORMAT=, AUDIOTRACK=)", _console.ToString());
        Assert.DoesNotContain("window is shown", _console.ToString());
    }

    [Fact]
    public void CompletionComesOnceAfterTheLastFileOfAListEndingWithAPlaylist()
    {
        ListMakerItem playlist = new ListMakerItem { MediaType = MediaType.Playlist };
        playlist.ChildItems.AddRange(new[] { Video("p1", 400), Video("p2", 400), Video("p3", 400) });
        ListMakerItem a = Video("a", 400);
        (List<float> progress, List<int> completions) = Convert(Initialized(), "f1", a, playlist);
        // The playlist itself has no file, so its three children plus one plain file give 4
        // outputs at the single completion.
        Assert.Equal(new[] { 4 }, completions);
        Assert.Equal(progress.OrderBy(p => p), progress);
        foreach (ListMakerItem item in playlist.ChildItems)
            AssertConverted(item.Filename, ".mpg");
    }

    [Fact]
    public void CompletionComesForAListOf41Files()
    {
        // 41 files of 10 bytes each; completion must still arrive once, with progress ending at
        // 1.0.
        ListMakerItem[] items = Enumerable.Range(0, 41).Select(i => Video("m" + i, 10)).ToArray();
        (List<float> progress, List<int> completions) = Convert(Initialized(), "f2", items);
        Assert.Equal(new[] { 41 }, completions);
        Assert.Equal(1.0F, progress.Last());
    }
}
