/*
 * Shows two lists of training images, positive and negative, and lets the user fill them by drag
 * and drop, by clipboard paste or by a reload from a directory that holds subfolders "1"
 * (positive) and "0" (negative). AddImages caps the file list, splits it into batches of 50 and
 * queues them on the SamplesViewItem for the target list. A 100 ms timer on the UI thread then
 * loads one batch per list on each tick, and a per-list label shows the progress. When both queues
 * are empty the timer stops, and a changed event is raised if the user edited the lists.
 * SaveValues copies every listed file into "tmp_copy\1" and "tmp_copy\0" under the trainer path
 * and then swaps that folder in as "tmp".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Drawing2D;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Label = System.Windows.Forms.Label;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Logging;
using System.Threading.Tasks;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class SampleViewControl : UserControl
    {
        private SampleView m_parent;
        /// <summary>
        /// Runs on the UI thread. It stops itself once no batch is pending, and AddImages starts it
        /// again when new files are queued.
        /// </summary>
        private Timer m_loadTimer = new Timer();

        public delegate void FileListChanged();
        public event FileListChanged changed;
        /// <summary>
        /// The DragEnter handler sets DragDropEffects.Copy directly, so this constant is not read.
        /// </summary>
        const DragDropEffects allowedDropEffect = DragDropEffects.Copy;
        /// <summary>
        /// Holds the data object from the last copy, cut or drag; each one is built by
        /// generateDataObject from the selected items' paths.
        /// </summary>
        private DataObject lastDropObject;
        /// <summary>
        /// Set by generateDataObject to the list the data came from. DragDrop ignores drops onto
        /// this list, so a drag does not add images back to its own list. The handlers clear it
        /// once the drag or clipboard action ends.
        /// </summary>
        private ListView lastsource;

        private IContainer components;
        private ImageList posSampleList;
        private ListView posImagelistView;
        private Label positiveSamplesLabel;
        private Label negativeSamplesLabel;
        private ListView negImagelistView;
        private ImageList negSampleList;

        Queue<LoadTask> m_loadqueue = new Queue<LoadTask>();

        /// <summary>
        /// Number of file paths in each batch that the timer loads per tick.
        /// </summary>
        private const int stepsize = 50;
        /// <summary>
        /// Index 0 is the negative list and index 1 the positive list. AddImages and listView_Cut
        /// choose the index by comparing the list view's Name with "posImagelistView".
        /// </summary>
        SamplesViewItem[] samples = new SamplesViewItem[2];
        /// <summary>
        /// Passed by value, so each SamplesViewItem keeps its own reference size. It starts at
        /// zero, which means the first accepted image sets that size.
        /// </summary>
        Size imagesize = new Size(0, 0);
        /// <summary>
        /// Set to true by user edits (paste, drop, cut, delete) and to false by Reload. Only when
        /// it is true does the end of loading raise changed and SaveValues write anything to disk.
        /// </summary>
        bool modified;

        /// <summary>
        /// Updated by LoadValues from the LockVCA restriction. When it is false, every drag, key
        /// and paste handler returns at once.
        /// </summary>
        bool m_editSettings = true;

        private void SendChangedEvent()
        {
            if (changed != null)
                changed();
        }

        private static void Log(string msg)
        {
            CmLog.Log(LoggingCategory.VCA, msg);
        }
        /// <summary>
        /// Looks up the text under the "VCA detectors" translation context, so the labels and their
        /// format strings follow the UI language.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("VCA detectors", text);
        }

        protected override void Dispose(bool disposing)
        {
            // Reset clears the queues and the image lists before the components are disposed.
            Reset();
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            posSampleList = new ImageList(components);
            posImagelistView = new ListView();
            positiveSamplesLabel = new Label();
            negativeSamplesLabel = new Label();
            negImagelistView = new ListView();
            negSampleList = new ImageList(components);
            SuspendLayout();

            posSampleList.ColorDepth = ColorDepth.Depth32Bit;
            posSampleList.ImageSize = new Size(16, 16);
            posSampleList.TransparentColor = Color.Transparent;

            posImagelistView.AllowDrop = true;
            posImagelistView.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            posImagelistView.LargeImageList = posSampleList;
            posImagelistView.Location = new Point(15, 30);
            posImagelistView.Name = "posImagelistView";
            posImagelistView.Size = new Size(970, 150);
            posImagelistView.TabIndex = 0;
            posImagelistView.UseCompatibleStateImageBehavior = false;
            posImagelistView.DragDrop += listView_DragDrop;
            posImagelistView.DragEnter += listView_DragEnter;
            posImagelistView.KeyDown += listView_KeyDown;
            posImagelistView.MouseDown += listView_MouseDown;
            posImagelistView.MouseMove += listView_MouseMove;

            positiveSamplesLabel.AutoSize = true;
            positiveSamplesLabel.Location = new Point(15, 10);
            positiveSamplesLabel.Name = "label1";
            positiveSamplesLabel.Size = new Size(85, 13);
            positiveSamplesLabel.TabIndex = 1;
            positiveSamplesLabel.Text = "Positive samples";

            negativeSamplesLabel.AutoSize = true;
            negativeSamplesLabel.Location = new Point(15, 190);
            negativeSamplesLabel.Name = "label2";
            negativeSamplesLabel.Size = new Size(91, 13);
            negativeSamplesLabel.TabIndex = 2;
            negativeSamplesLabel.Text = "Negative samples";

            negImagelistView.AllowDrop = true;
            negImagelistView.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            negImagelistView.LargeImageList = negSampleList;
            negImagelistView.Location = new Point(15, 210);
            negImagelistView.Name = "negImagelistView";
            negImagelistView.Size = new Size(970, 150);
            negImagelistView.TabIndex = 3;
            negImagelistView.UseCompatibleStateImageBehavior = false;
            negImagelistView.DragDrop += listView_DragDrop;
            negImagelistView.DragEnter += listView_DragEnter;
            negImagelistView.KeyDown += listView_KeyDown;
            negImagelistView.MouseDown += listView_MouseDown;
            negImagelistView.MouseMove += listView_MouseMove;

            negSampleList.ColorDepth = ColorDepth.Depth32Bit;
            negSampleList.ImageSize = new Size(16, 16);
            negSampleList.TransparentColor = Color.Transparent;

            Controls.Add(posImagelistView);
            Controls.Add(positiveSamplesLabel);
            Controls.Add(negImagelistView);
            Controls.Add(negativeSamplesLabel);
            Name = "SampleViewControl";
            Size = new Size(1000, 374);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Sets the list colors, the translated label texts and formats, and one SamplesViewItem
        /// per list. The timer starts straight away; with both queues empty, its first tick finds
        /// nothing to do and stops it.
        /// </summary>
        public SampleViewControl(SampleView parent)
        {
            m_parent = parent;
            modified = false;

            InitializeComponent();

            posImagelistView.BackColor = ColorScheme.GetControlColor(IxdalinStyle.ControlState.Normal, IxdalinStyle.ControlColors.BackgroundColor);
            posImagelistView.ForeColor = ColorScheme.GetControlColor(IxdalinStyle.ControlState.Normal, IxdalinStyle.ControlColors.Font);

            negImagelistView.BackColor = ColorScheme.GetControlColor(IxdalinStyle.ControlState.Normal, IxdalinStyle.ControlColors.BackgroundColor);
            negImagelistView.ForeColor = ColorScheme.GetControlColor(IxdalinStyle.ControlState.Normal, IxdalinStyle.ControlColors.Font);

            negativeSamplesLabel.Text = tr("Negative samples");
            positiveSamplesLabel.Text = tr("Positive samples"); ;

            negativeSamplesLabel.ForeColor = IxdalinColors2.IxdalinRed;
            positiveSamplesLabel.ForeColor = IxdalinColors2.IxdalinLightGreen_OK;

            m_loadTimer.Interval = 100;
            m_loadTimer.Tick += M_loadTimer_Tick;

            // Each format string has two placeholders for the loading text (loaded so far,
            // expected total) and one for the finished text (total).
            samples[0] = new SamplesViewItem(negImagelistView, negativeSamplesLabel, imagesize, tr("Negative samples: Loading {0} of {1}"), tr("Negative samples: {0}"));
            samples[1] = new SamplesViewItem(posImagelistView, positiveSamplesLabel, imagesize, tr("Positive samples: Loading {0} of {1}"), tr("Positive samples: {0}"));

            m_loadTimer.Start();
        }

        /// <summary>
        /// Handles both lists in the same tick. A list with pending batches loads one batch, and
        /// the other list can be idle meanwhile.
        /// </summary>
        private void M_loadTimer_Tick(object sender, EventArgs e)
        {
            bool finished = true;
            for (int i = 0; i < 2; ++i)
                if (samples[i].loadqueue.Count > 0)
                {
                    samples[i].LoadImages();
                    finished = false;
                }

            if (finished)
            {
                m_loadTimer.Stop();
                // Because Reload sets modified to false first, images loaded from the stored
                // configuration do not raise changed; edits by the user do.
                if (modified)
                    SendChangedEvent();
            }
        }
        /// <summary>
        /// Not used by the queue logic shown here; SamplesViewItem queues plain string arrays.
        /// </summary>
        public class LoadTask
        {
            public string[] images;
            public LoadTask(string[] files)
            {
                images = files;
            }
        }
        /// <summary>
        /// Holds the loading state for one list view: its pending batches, its image count, its
        /// reference image size and its label. The counters are guarded by a lock on the list view,
        /// because setLabel and Reset can run off the UI thread.
        /// </summary>
        public class SamplesViewItem
        {
            public SamplesViewItem(ListView listview, Label label, Size imagesize, string formatloading, string formatfinished)
            {
                this.listview = listview;
                this.label = label;
                this.imagesize = imagesize;
                this.formatloading = formatloading;
                this.formatfinished = formatfinished;

                // Also sets the label to show zero images.
                Reset();
            }
            /// <summary>
            /// Upper limit on the number of items a list view can hold; cropToMaxNumberOfFiles
            /// enforces it.
            /// </summary>
            private const int MAX_NUMBER_OF_TRAINING_SAMPLES = 1024;

            private Label label;
            private Size imagesize;
            public ListView listview;
            public Queue<string[]> loadqueue = new Queue<string[]>();
            /// <summary>
            /// numImages is the total the label reports (items already shown plus queued files,
            /// minus rejected ones). queuedImages counts files that are queued but not yet handled.
            /// </summary>
            private int numImages, queuedImages;
            private string formatloading, formatfinished;

            /// <summary>
            /// Setting numImages to zero also stops a batch that LoadImages is processing, because
            /// its loop breaks when numImages is 0.
            /// </summary>
            public void Reset()
            {
                lock (listview)
                {
                    numImages = 0;
                    queuedImages = 0;
                }
                setLabel();

                lock (loadqueue)
                {
                    loadqueue.Clear();
                }
                imagesize.Width = 0;
                imagesize.Height = 0;
            }
            /// <summary>
            /// Counts only the items already in the list view. Example: with 1000 items and 50 new
            /// files, leftSlots is 24, so the first 24 files are returned. With 1024 items it
            /// returns null, and AddImages then adds nothing.
            /// </summary>
            public string[] cropToMaxNumberOfFiles(string[] files)
            {
                string[] ret = files;

                int leftSlots = MAX_NUMBER_OF_TRAINING_SAMPLES - listview.Items.Count;
                if(leftSlots < files.Length)
                {
                    if(leftSlots > 0)
                    {
                        ret = files.SubArray<string>(0, leftSlots);
                        return ret;
                    }
                    else
                    {
                        return null;
                    }
                }

                return ret;
            }
            /// <summary>
            /// A positive argument adds to the queued count, a negative one only triggers a recount
            /// from the list view, and zero leaves the total as it is. Example: with 10 items
            /// shown, setLabel(100) makes the total 110, and the label reads "Loading 10 of 110".
            /// If the first batch of 50 brings in 48 items and 2 are rejected, the total drops to
            /// 108, and the label reads "Loading 58 of 108".
            /// </summary>
            public void setLabel(int addImages = 0)
            {
                // The label is created on the UI thread. Calls from the Reload task are sent there
                // asynchronously, and this call returns before the label changes.
                if (label.InvokeRequired)
                {
                    EventHandler e = new EventHandler((object o, EventArgs s) =>
                    {
                        setLabel(addImages);
                    });
                    label.BeginInvoke(e);
                    return;
                }
                int labelnumber = 0;
                lock (listview)
                {
                    if (addImages > 0)
                    {
                        queuedImages += addImages;
                        numImages = listview.Items.Count + queuedImages;
                    }
                    else if (addImages < 0)
                        numImages = listview.Items.Count;

                    labelnumber = numImages;
                }
                if (labelnumber <= listview.Items.Count)
                    label.Text = string.Format(formatfinished, labelnumber);
                else label.Text = string.Format(formatloading, listview.Items.Count, labelnumber);
            }
            /// <summary>
            /// Takes one batch from the queue. It accepts only paths that are not directories, end
            /// in "tif" and can be read as an image of the list's reference size. Accepted paths
            /// become list items named by the full path, which is later used as the source path for
            /// copy, drag and save. Rejected paths lower the expected total.
            /// </summary>
            public void LoadImages()
            {
                string[] files;
                lock (loadqueue)
                {
                    files = loadqueue.Dequeue();
                }
                listview.View = View.LargeIcon;

                ImageList images = listview.LargeImageList;
                // If the list has no large image list, the batch is dropped and the counters are
                // not changed.
                if (images == null)
                    return;
                if (imagesize.Width > 0 && imagesize.Height > 0)
                    images.ImageSize = imagesize;

                listview.BeginUpdate();

                ListViewItem[] addfiles = new ListViewItem[files.Length];
                int addfilesIndex = 0;
                // When the NoVideo restriction is set, items are still added, but no thumbnail is
                // loaded into the image list.
                bool addimages = (Settings.Settings.Restrictions & Settings.Settings.RestrictionFlags.NoVideo) == 0;
                int unsupportedImages = 0;
                foreach (string f in files)
                {
                    if (f == null)
                        break;

                    lock (listview)
                    {
                        if (numImages == 0)
                            break;
                    }
                    try
                    {
                        FileAttributes attr = File.GetAttributes(f);
                        if (!attr.HasFlag(FileAttributes.Directory) && f.EndsWith("tif"))
                        {
                            bool setimagesize = false;
                            Image img = null;
                            using (var fs = new FileStream(f, FileMode.Open, FileAccess.Read))
                            {
                                // Stream validation is turned off, so the image file is read only
                                // as far as the header needs.
                                img = Image.FromStream(fs, false, false);
                            }
                            if (img == null)
                            {
                                unsupportedImages++;
                                continue;
                            }
                            // The first readable image with a positive size becomes the reference
                            // size for this list; later images must match it exactly. Example: if
                            // the first image is 64x128, a 64x64 image is rejected and counted as
                            // unsupported.
                            if (imagesize.Width <= 0 && imagesize.Height <= 0 && img.Width > 0 && img.Height > 0)
                            {
                                setimagesize = true;
                                imagesize.Width = img.Width;
                                imagesize.Height = img.Height;
                            }
                            if (img.Width == imagesize.Width && img.Height == imagesize.Height)
                            {
                                addfiles[addfilesIndex] = new ListViewItem();
                                // The index is the image list's count before the thumbnail is
                                // added, so it points at the slot this file's thumbnail takes.
                                addfiles[addfilesIndex].ImageIndex = images.Images.Count;
                                addfiles[addfilesIndex].Name = f;
                                ++addfilesIndex;
                                if (setimagesize)
                                    images.ImageSize = imagesize;
                                if (addimages)
                                    Galrodor.Imagelist.AddFromFile(f, images);
                            }
                            else
                            {
                                Console.WriteLine("ERROR: " + img.Width + "!=" + imagesize.Width + "||" + img.Height + "!=" + imagesize.Height);
                                unsupportedImages++;
                            }
                        }
                        else
                            unsupportedImages++;
                    }
                    catch (Exception e)
                    {
                        Log("Error while read image " + f + ": " + e.Message);
                        unsupportedImages++;
                        continue;
                    }   
                }
                lock (listview)
                {
                    numImages -= unsupportedImages;
                    // The whole batch length is removed from the queued count, accepted and
                    // rejected files alike, so the count is back to zero when every queued batch
                    // has been handled.
                    queuedImages -= files.Length;
                }
                ListViewItem[] addfilesSubArray = addfiles;
                // addfiles was sized for the whole batch, so it is cut to the filled part;
                // otherwise AddRange would get null entries.
                if(addfilesIndex < files.Length)
                {
                    addfilesSubArray = addfiles.SubArray(0, addfilesIndex);
                }
                listview.Items.AddRange(addfilesSubArray);
                listview.EndUpdate();
                // The list now holds the accepted items, and this call shows either the finished
                // total or the updated loading progress.
                setLabel();
            }
        }
        /// <summary>
        /// Can be called off the UI thread (from Reload). Example: 120 files become the batches
        /// 0–49, 50–99 and 100–119; SubArray shortens the last batch.
        /// </summary>
        private void AddImages(string[] files, ListView listview)
        {
            int listindex = listview.Name == "posImagelistView" ? 1 : 0;

            files = samples[listindex].cropToMaxNumberOfFiles(files);
            if(files == null)
            {
                return;
            }

            samples[listindex].setLabel(files.Length);
            // The timer is restarted only when the queue was empty, because a non-empty queue
            // means it is still running. The start is sent to the UI thread when called from a
            // background task.
            bool start = samples[listindex].loadqueue.Count == 0;
            for (int j = 0; j < files.Length; j += stepsize)
            {
                string[] f = files.SubArray(j, stepsize);
                lock (samples[listindex].loadqueue)
                {
                    samples[listindex].loadqueue.Enqueue(f);
                }
                if (j == 0 && start)
                {
                    if (InvokeRequired)
                        BeginInvoke(new MethodInvoker(m_loadTimer.Start));
                    else
                        m_loadTimer.Start();
                }
            }
        }
        /// <summary>
        /// Builds a FileDrop entry with the selected items' full paths and a text entry with the
        /// same paths joined by ";". It also records the list as lastsource.
        /// </summary>
        private DataObject generateDataObject(ListView listview)
        {
            string[] files = new string[listview.SelectedItems.Count];
            int index = 0;
            string strings = "";
            foreach (ListViewItem item in listview.SelectedItems)
            {
                files[index++] = item.Name;
                if (strings != "")
                    strings += ";";
                strings += item.Name;
            }
            DataObject dataObject = new DataObject(DataFormats.FileDrop, files);
            dataObject.SetData(DataFormats.StringFormat, strings);
            lastsource = listview;
            return dataObject;
        }
        /// <summary>
        /// directory must end with a path separator, because file names are appended to it
        /// directly. Name clashes get a numeric prefix: if "a.tif" exists, the copy becomes
        /// "0a.tif", then "1a.tif" and so on. Any error is passed to the caller, so SaveValues
        /// stops before it replaces the old folder.
        /// </summary>
        private void CopyToDirectory(ListView listview, string directory)
        {
            try
            {
                Directory.CreateDirectory(directory);
            }
            catch (Exception e)
            {
                throw;
            }
            foreach (ListViewItem item in listview.Items)
            {
                try
                {
                    int i = 0;
                    string imagename = directory + Path.GetFileName(item.Name);
                    while (File.Exists(imagename))
                    {
                        imagename = directory + i.ToString() + Path.GetFileName(item.Name);
                        i++;
                    }
                    File.Copy(item.Name, imagename);
                }
                catch
                {
                    throw;
                }
            }
        }
        private void CopyDirectory(string from, string to)
        {
            try
            {
                string[] files = Directory.GetFiles(from);
                Directory.CreateDirectory(to);
                foreach (var file in files)
                    File.Copy(file, to + Path.GetFileName(file));
            }
            catch (Exception e)
            {
            }
        }

        private void listView_MouseDown(object sender, MouseEventArgs e)
        {
            ListView listView = (ListView)sender;

        }
        /// <summary>
        /// Only a file drop is accepted, and only as a copy.
        /// </summary>
        private void listView_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (!m_editSettings) return;

            if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
            else e.Effect = DragDropEffects.None;
        }
        /// <summary>
        /// With Ctrl held: A selects all, C copies the paths to the clipboard, V pastes and X cuts.
        /// Delete alone removes the selection.
        /// </summary>
        private void listView_KeyDown(object sender, KeyEventArgs e)
        {
            if (!m_editSettings) return;

            ListView listview = (ListView)sender;
            if (e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.A:
                        foreach (ListViewItem item in listview.Items)
                            item.Selected = true;
                        break;
                    case Keys.C:
                        lastDropObject = generateDataObject(listview);
                        lastsource = null;
                        // The second argument keeps the data on the clipboard after the
                        // application exits.
                        System.Windows.Forms.Clipboard.SetDataObject(lastDropObject, true);
                        break;
                    case Keys.V:
                        IDataObject obj = System.Windows.Forms.Clipboard.GetDataObject();
                        listView_Paste(listview, obj);
                        break;
                    case Keys.X:
                        // The data object is built before the cut, because the cut removes the
                        // selected items it reads.
                        lastDropObject = generateDataObject(listview);
                        lastsource = null;
                        listView_Cut(listview);
                        System.Windows.Forms.Clipboard.SetDataObject(lastDropObject, true);
                        break;
                }
            }
            else
            {
                switch (e.KeyCode)
                {
                    case Keys.Delete:
                        listView_Cut(listview);
                        lastDropObject = null;
                        lastsource = null;
                        break;
                }
            }
        }
        /// <summary>
        /// Removes the selected items and their thumbnails. The negative count makes setLabel
        /// recount from the list view, and changed is raised right away rather than when the timer
        /// stops.
        /// </summary>
        private void listView_Cut(ListView listview)
        {
            if (!m_editSettings) return;

            int numItems = listview.SelectedItems.Count;
            if (numItems > 0)
            {
                foreach (ListViewItem item in listview.SelectedItems)
                {
                    listview.LargeImageList.Images.RemoveByKey(item.ImageKey);
                    listview.Items.Remove(item);
                }
                modified = true;
                int listindex = listview.Name == "posImagelistView" ? 1 : 0;
                samples[listindex].setLabel(-numItems);
                SendChangedEvent();
            }
        }
        private void listView_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (!m_editSettings) return;

            ListView listview = (ListView)sender;
            // A drop on the list that started the current drag is ignored; only the other list, or
            // another application, can receive it.
            if (listview != null && listview != lastsource)
            {
                listView_Paste(listview, e.Data);
            }
        }
        /// <summary>
        /// If the path already ends with the suffix, its own files are returned, and errors reach
        /// the caller. Otherwise the subfolder path plus suffix is tried, and an empty array is
        /// returned if it cannot be read.
        /// </summary>
        private string[] GetDirectoryFiles(string path, string suffix)
        {
            string[] files = new string[0];
            if (path.EndsWith(suffix))
                files = Directory.GetFiles(path);
            else
            {
                try
                {
                    files = Directory.GetFiles(path + suffix);
                }
                catch (Exception e)
                {
                }
            }
            return files;
        }
        private void AddDirectory(string path, ListView listview)
        {
            FileAttributes attr = File.GetAttributes(path);
            if (attr.HasFlag(FileAttributes.Directory))
            {
                string[] files = Directory.GetFiles(path);
                if (files.Length != 0)
                {
                    modified = true;
                    AddImages(files, listview);
                }
            }
        }
        /// <summary>
        /// Each dropped directory is checked for subfolders "1" and "0", whose files go to the
        /// positive and negative lists whatever list received the drop. A directory with neither
        /// subfolder has its files added to the target list. If any dropped entry is a plain file,
        /// the whole dropped array goes to the target list, and LoadImages rejects the directory
        /// paths in it. An exception stops the remaining entries and is written to the console.
        /// </summary>
        private void listView_Paste(ListView listview, IDataObject dataObject)
        {
            if (!m_editSettings) return;

            try
            {
                Console.WriteLine("Drop " + dataObject.GetData(DataFormats.StringFormat));
                string[] files = (string[])dataObject.GetData(DataFormats.FileDrop);
                bool hasFiles = false;
                foreach (string f in files)
                {
                    FileAttributes attr = File.GetAttributes(f);
                    if (attr.HasFlag(FileAttributes.Directory))
                    {
                        var positives = GetDirectoryFiles(f, "\\1");
                        if (positives.Length != 0)
                        {
                            modified = true;
                            AddImages(positives, posImagelistView);
                        }
                        var negatives = GetDirectoryFiles(f, "\\0");
                        if (negatives.Length != 0)
                        {
                            modified = true;
                            AddImages(negatives, negImagelistView);
                        }
                        if (positives.Length == 0 && negatives.Length == 0)
                        {
                            AddDirectory(f, listview);
                        }
                    }
                    else
                    {
                        hasFiles = true;
                    }
                }
                if (hasFiles)
                {
                    modified = true;
                    AddImages(files, listview);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot drop " + e.Message);
            }

        }
        /// <summary>
        /// Any mouse move with the left button held starts a drag of the current selection.
        /// DoDragDrop returns only when the drag ends, and then lastsource is cleared so later
        /// drops onto this list are accepted again.
        /// </summary>
        private void listView_MouseMove(object sender, MouseEventArgs e)
        {
            if (!m_editSettings) return;

            ListView listview = (ListView)sender;

            if (e.Button == MouseButtons.Left)
            {
                lastDropObject = generateDataObject(listview);
                listview.DoDragDrop(lastDropObject, DragDropEffects.Copy);
                lastsource = null;
            }
        }
        private void listView_Reset(ListView listview, ImageList imagelist)
        {
            listview.Clear();
            imagelist.Images.Clear();
        }

        /// <summary>
        /// Runs Reload on a thread-pool task; the UI thread is reached through AddImages and
        /// setLabel, which send their work there.
        /// </summary>
        public void StartReload(string path)
        {
            Task.Factory.StartNew(() => Reload(path));
        }

        /// <summary>
        /// Reads subfolder "1" into the positive list and "0" into the negative list. A missing or
        /// unreadable subfolder is skipped on its own, and a missing path does nothing. modified is
        /// set to false so that this load does not raise changed or cause a save.
        /// </summary>
        public void Reload(string path)
        {
            if (Directory.Exists(path))
            {
                modified = false;
                try
                {
                    string[] files = Directory.GetFiles(path + "\\1");
                    AddImages(files, posImagelistView);
                }
                catch (Exception e)
                {
                }
                try
                {
                    string[] files = Directory.GetFiles(path + "\\0");
                    AddImages(files, negImagelistView);
                }
                catch (Exception e)
                {
                }
            }
        }
        public void LoadValues()
        {
            // This only sets whether editing is allowed; the images arrive separately through the
            // "images" key.
            m_editSettings = (Settings.Settings.Restrictions & Settings.Settings.RestrictionFlags.LockVCA) == 0;
            m_parent.SendEventValueReceived();
        }
        /// <summary>
        /// Does nothing unless the user edited the lists. The new content is built in "tmp_copy"
        /// first, and "tmp" is deleted and replaced only after both lists were copied, so an error
        /// during copying leaves the old "tmp" in place. Errors are logged and not rethrown.
        /// </summary>
        public void SaveValues()
        {
            string path = Config.CameraTrainerPath + "\\tmp";
            string copypath = Config.CameraTrainerPath + "\\tmp_copy";
            if (modified)
            {   
                try
                {                    
                    if (Directory.Exists(copypath))
                        Directory.Delete(copypath, true);
                    Directory.CreateDirectory(copypath);
                    CopyToDirectory(posImagelistView, copypath + "\\1\\" );
                    CopyToDirectory(negImagelistView, copypath + "\\0\\" );
                    
                    if(Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                    Directory.Move(copypath, path);
                }
                catch (Exception e)
                {
                    Log("Error while save image: " + e.Message);
                }
            }
        }
        public void RWError(string id, Utility.ValueOptions vo)
        {
        }

        /// <summary>
        /// Clears each list's pending batches and counters, which also stops a batch in progress.
        /// It then empties both list views and image lists, asynchronously on the UI thread when
        /// called from another thread.
        /// </summary>
        public void Reset()
        {
            lock (m_loadqueue)
            {
                if (m_loadqueue.Count > 0)
                    m_loadTimer.Stop();
                m_loadqueue.Clear();
            }
            for (int i = 0; i < samples.Length; ++i)
                samples[i].Reset();
            if (InvokeRequired)
            {
                EventHandler e = new EventHandler((object o, EventArgs e2) =>
                {
                    listView_Reset(posImagelistView, posSampleList);
                    listView_Reset(negImagelistView, negSampleList);
                });

                BeginInvoke(e);
                return;
            }
            listView_Reset(posImagelistView, posSampleList);
            listView_Reset(negImagelistView, negSampleList);
        }
        public void ValueWritten(string id, Utility.ValueOptions vo)
        {
        }
        public void SetValue(string id, object val, Utility.ValueOptions vo)
        {
            if (id == "")
                return;
        }
    }

    public static class SArray
    {
        /// <summary>
        /// Copies length elements starting at index, and cuts length down to what remains. Example:
        /// for 120 elements, SubArray(100, 50) returns 20.
        /// </summary>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            if (index + length > data.Length)
                length = data.Length - index;
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
