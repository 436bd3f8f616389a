/*
 * Converts each queued list file with a COM converter object on a background thread. Launch stores
 * the list and callbacks and starts ProcessList, which counts leaf files and then walks the list
 * through WriteItem. For each file, options from the list title become converter properties,
 * CONVERT runs, and polled packet counts become an overall percentage sent to the progress
 * callback; completion fires once it reaches 1. Cancel sets a volatile flag the worker checks.
 * ItemAdded and ItemRemoved keep totals measured against free space on drive C.
 */
using System;
using Microsoft.MediaCenter.AddIn.ListMaker;
using System.Runtime.InteropServices;
using Microsoft.MediaCenter.AddIn;
using System.Threading;
using System.Collections;



namespace MediaCenter.TSListConverter.AddIn
{
    #region ListMakerApp TSListConverter class
    public class TSListConverter : MarshalByRefObject, IAddInModule, ListMakerApp
    {
        // Brand info for the AddIn.
        private CBrandInfo _bi = null;

        /// <summary>
        /// Win32 call; the first out value is the bytes free to the calling user, which
        /// GetFreeSpace returns.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        //Current byte size of the list
        private long _byteUsed = 0;

        //Current item size
        private int _itemUsed = 0;

        private float _progressPercentage = 0.0F;
        private Thread _thread;
        private volatile bool _cancelled = false;

        // Callback functions call this function to tell us how far along the task is.
        private ProgressChangedEventHandler _pce = null;

        // Callback functions call this functio to tell us the task is now complete.
        private CompletionEventHandler _ce = null;

        // List that will be processsed
        private ListMakerList _lml = null;

        /// <summary>
        /// Accepts a bare drive letter: C becomes C:\ before the query, and a value already ending
        /// in :\ is passed unchanged.
        /// </summary>
        private static ulong GetFreeSpace(string driveDirectoryName)
        {

            if (!driveDirectoryName.EndsWith(@":\"))
            {
                driveDirectoryName += @":\";
            }

            ulong free, total, totalFree;
            GetDiskFreeSpaceEx(driveDirectoryName, out free, out total, out totalFree);
            return free;
        }

        public void Initialize(IDictionary dictAppInfo, IDictionary dictEntryPoint)
        {
            _bi = new CBrandInfo();

            try
            {
                // Launch and Uninitialize both use this converter without creating it, so
                // Initialize must run first; a creation failure propagates to the caller.
                sbeApp = new SbeApp.SbeAppClass();

            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Uninitialize()
        {
            sbeApp.SbeExecute("CLOSE", "");
            sbeApp = null;
        }

        public virtual long ByteUsed { get { return _byteUsed; } }

        public virtual float ProgressPercentage { get { return _progressPercentage; } }

        public virtual int ItemUsed { get { return _itemUsed; } }

        public virtual void Repeat(ListMakerList lml, ProgressChangedEventHandler pce, CompletionEventHandler ce)
        {
            Launch(lml, pce, ce);
        }

        public virtual bool Repeatable { get { return true; } }

        public virtual bool StatusAsPercentage { get { return true; } }

        public virtual TimeSpan TimeUsed
        {
            get
            {
                return new TimeSpan();
            }
        }

        public virtual bool CanProceed { get { return true; } }

        public virtual IBrandInfo BrandInfo { get { return _bi; } }

        public virtual ProgressType ProgressType { get { return ProgressType.StatusUpdate; } }

        public virtual TimeSpan TimeRemaining
        {
            get
            {
                return new TimeSpan();
            }
        }

        /// <summary>
        /// Clears the running totals kept by ItemAdded and ItemRemoved and reported by ByteUsed and
        /// ItemUsed.
        /// </summary>
        public virtual void RemoveAllItems()
        {
            _byteUsed = 0;
            _itemUsed = 0;
        }

        /// <summary>
        /// Progress and the cancel flag are reset first so Repeat can rerun a list after a finish
        /// or a Cancel; the list and callbacks go into fields because the worker thread reads them.
        /// </summary>
        public virtual void Launch(ListMakerList lml, ProgressChangedEventHandler pce, CompletionEventHandler ce)
        {
            _progressPercentage = 0.0F;
            _cancelled = false;
            _pce = pce;
            _ce = ce;
            _lml = lml;
            _thread = new Thread(new ThreadStart(ProcessList));
            _thread.Name = "ProcessListThread";
            // As a background thread it does not keep the process alive if the host exits
            // mid-conversion.
            _thread.IsBackground = true;
            _thread.Priority = ThreadPriority.Normal;
            _thread.Start();


        }


        /// <summary>
        /// Shared by ProcessList and WriteItem: numItems is the total leaf file count and curItem
        /// the number of files already finished.
        /// </summary>
        int curItem = 0;
        int numItems = 0;

        private void ProcessList()
        {

            IEnumerable listItems = _lml.Items;
            // Reports 0 at once; the list is then enumerated twice, once to count files and once
            // to convert them.
            OnProgressUpdate(null, null);

            numItems = 0;
            foreach (ListMakerItem l in listItems)
            {
                if (l != null)
                    numItems += CountFiles(l);

            }

            listItems = _lml.Items;
            curItem = 0;

            foreach (ListMakerItem l in listItems)
            {

                WriteItem(0, l);
            }


        }

        // A playlist's files are converted one by one, so progress counts them.
        private static int CountFiles(ListMakerItem lmi)
        {
            // A playlist holding a nested playlist of two files plus one loose file counts 3; an
            // empty playlist counts 0.
            if (lmi.MediaType != MediaType.Playlist)
                return 1;
            int files = 0;
            foreach (ListMakerItem l in lmi.ChildItems)
                files += CountFiles(l);
            return files;
        }

        private void OnProgressUpdate(object source, EventArgs e)
        {

            // The percentage reaches 1 when the last file finishes or after Cancel, and that
            // update becomes the completion callback instead of a progress report.
            if (_progressPercentage < 1.0F)
            {
                ProgressChangedEventArgs pcea = new ProgressChangedEventArgs(this.ProgressPercentage, this.TimeRemaining, this.ProgressType);
                if (_pce != null)
                    _pce(null, pcea);
            }
            else
            {
                OnCompletionEvent(null, null);
            }


        }

        private void OnCompletionEvent(object source, EventArgs e)
        {

            CompletionEventArgs cea = new CompletionEventArgs();
            if (_ce != null)
                _ce(null, cea);
        }

        private void WriteItem(int depth, ListMakerItem lmi)
        {
            if (_cancelled)
                return;

            // Playlists are expanded depth-first in list order, so only leaf files reach the
            // converter.
            if (lmi.MediaType == MediaType.Playlist)
            {
                IEnumerable childItems = lmi.ChildItems;
                foreach (ListMakerItem l in childItems)
                {

                    WriteItem(depth + 1, l);
                }
            }
            else
            {
                sbeApp.set_SbeProperty("INFILE", lmi.Filename);

                String sTempTitle;
                int target;
                char cType;
                // Only the first t and the first f in the lowercased title are examined, each
                // needing a digit 0 to 3 right after it. For F2 T1 the title becomes f2 t1, giving
                // FORMAT 2 and AUDIOTRACK 1; in test t1 the first t is followed by e, so no track
                // is set.
                sTempTitle = _lml.ListTitle.ToLower();

                // Check for audio track
                target = sTempTitle.IndexOf("t", 0);
                if (target != -1 && target + 1 < sTempTitle.Length)
                {
                    cType = sTempTitle[target + 1];
                    if (cType == '0' || cType == '1' || cType == '2' || cType == '3')
                    {
                        sbeApp.set_SbeProperty("AUDIOTRACK", sTempTitle.Substring(target + 1, 1));
                    }
                }

                target = sTempTitle.IndexOf("f", 0);
                if (target != -1 && target + 1 < sTempTitle.Length)
                {
                    cType = sTempTitle[target + 1];
                    if (cType == '0' || cType == '1' || cType == '2' || cType == '3')
                    {
                        sbeApp.set_SbeProperty("FORMAT", sTempTitle.Substring(target + 1, 1));

                        // Any d in the title, checked only after a format was accepted, makes the
                        // converter run SHOW before converting.
                        target = sTempTitle.IndexOf("d", 0);
                        if (target != -1)
                        {
                            sbeApp.SbeExecute("SHOW", "");
                        }
                    }
                }

                sbeApp.SbeExecute("CONVERT", "");
                float fileProgress = 0;

                long maxPacket = 0;
                string szValue;

                // If MAXPACKET is empty, maxPacket stays 0 and this file's progress stays 0 until
                // STATUS reports 0.
                szValue = sbeApp.get_SbeProperty("MAXPACKET");
                if (szValue.Length > 0)
                    maxPacket = long.Parse(szValue);

                while (fileProgress < 1.0)
                {

                    // Polling every half second with a cancel check between polls lets Cancel end
                    // the loop within one interval, without advancing curItem.
                    Thread.Sleep(500);
                    if (_cancelled)
                        return;
                    szValue = sbeApp.get_SbeProperty("CURPACKET");
                    // An empty CURPACKET is replaced by maxPacket, giving a fraction of 1 whenever
                    // maxPacket is above 0.
                    if (szValue.Length == 0)
                        szValue = maxPacket.ToString();
                    fileProgress = maxPacket > 0 ? float.Parse(szValue) / maxPacket : 0;
                    szValue = sbeApp.get_SbeProperty("STATUS");
                    if (szValue == "0")
                        fileProgress = 1.0F;

                    // With 4 files, halfway through the third gives (2 + 0.5) / 4 = 0.625;
                    // finishing the fourth gives (3 + 1) / 4 = 1, which triggers completion.
                    _progressPercentage = (curItem + fileProgress) / this.numItems;


                    OnProgressUpdate(null, null);
                }
                curItem++;
            }
        }

        public virtual StatusFormat PreferredStatusFormat { get { return StatusFormat.ByteSize; } }

        public virtual void ItemRemoved(ListMakerItem item)
        {
            _byteUsed -= item.ByteSize;
            _itemUsed--;
        }

        public virtual int ItemCapacity { get { return 10000; } }

        public virtual bool StatusIsRemaining
        {
            get
            {
                return true;
            }
        }

        public virtual bool OrderIsImportant
        {
            get
            {
                return true;
            }
        }

        public virtual MediaType SupportedMediaTypes { get { return MediaType.Audio | MediaType.Video; } }

        public virtual void ItemAdded(ListMakerItem item)
        {
            _byteUsed += item.ByteSize;
            _itemUsed++;
        }

        public virtual TimeSpan TimeCapacity
        {
            get
            {
                return new TimeSpan();
            }
        }

        public virtual long ByteCapacity
        {
            get
            {
                // Free space on drive C is re-queried on each read, whichever drive the listed
                // files are on.
                return (long)(GetFreeSpace("C"));
            }
        }

        public virtual void Cancel()
        {
            // The volatile flag makes the worker thread see the change; with progress at 1, a
            // later OnProgressUpdate reports completion, and STOP halts the running conversion.
            _cancelled = true;
            _byteUsed = 0;
            _itemUsed = 0;
            _progressPercentage = 1.0f;
            if (sbeApp != null)
                sbeApp.SbeExecute("STOP", "");
        }

        public virtual bool StartOnProceed { get { return true; } }

        SbeApp.SbeAppClass sbeApp = null;


    }
    #endregion


    #region old doohickie
    // True HELLO WORLD Pivot custom code
    public class TSListConverterOld : MarshalByRefObject, IAddInModule, IAddInEntryPoint
    {

        private string _selectedDrive = "C:";

        ////REGION: IAddInModule implementation
        ////( please refer to Help file: $(MCESDK_DOCUMENT)\IAddInModule Interface.htm for detailed implementation information )
        void IAddInModule.Initialize(IDictionary dictAppInfo, IDictionary dictEntryPoint)
        {
        }

        /// <summary>
        /// Nothing is set up or released here; Launch works only through the host passed to it.
        /// </summary>
        void IAddInModule.Uninitialize()
        {
        }


        // We implement this in case someone tries to launch us from an ehres: command.
        void IAddInEntryPoint.Launch(AddInHost host)
        {
            object[] pages;
            // First show the Pivot page.
            pages = new object[] { 1 };
            host.HostControl.Dialog("Hello World", "NewUI1", pages, 30, false, null, null);
        }
    }
    #endregion


}
