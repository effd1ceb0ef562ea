/*
 * A modal dialog over a list of image files. The constructor lists the files by name in the given
 * order, and loading starts a BitmapResizer that feeds 32×32 thumbnails back by index. The Add
 * menu starts a second resizer at the upload size, whose single callback stores the resulting
 * files and closes the dialog with OK. Closing stops whichever resizers exist.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SkyBook
{
    public delegate void GetThumbnailCallbackDelegate(int n, Bitmap tn);
    public delegate void ResizeBitmapCallbackDelegate(Collection<FileInfo> newAdded);

    /// <summary>
    /// Lists the files to add with their thumbnails; Add resizes them for upload and returns them in AddedFiles.
    /// </summary>
    public class BatchAddForm : Form
    {
        private static readonly Size uploadSize = new Size(640, 640);

        private ArrayList jpgFiles;
        private ListView fileList = new ListView();
        private ImageList thumbnails = new ImageList();
        private BitmapResizer thumbResizer;
        private BitmapResizer uploadResizer;

        public Collection<FileInfo> AddedFiles;

        public BatchAddForm(ArrayList inJpgFiles)
        {
            jpgFiles = inJpgFiles;

            thumbnails.ImageSize = new Size(32, 32);
            fileList.SmallImageList = thumbnails;
            fileList.View = View.List;
            fileList.Dock = DockStyle.Fill;
            // Items are added in jpgFiles order, so the index n in a resizer callback is also the
            // list item's index.
            foreach (FileInfo fi in jpgFiles)
            {
                fileList.Items.Add(fi.Name);
            }
            Controls.Add(fileList);

            Menu = new MainMenu();
            Menu.MenuItems.Add("Add", new EventHandler(AddClick));
            Menu.MenuItems.Add("Cancel", new EventHandler(CancelClick));
            Text = "Add photos";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            thumbResizer = new BitmapResizer(this, jpgFiles, thumbnails.ImageSize, new GetThumbnailCallbackDelegate(ThumbnailDone));
            thumbResizer.Start();
        }

        /// <summary>
        /// Images are appended in arrival order, so ImageIndex is the image count minus one, not n.
        /// With an unusable first file (null) and two good ones, the items get -1, 0 and 1.
        /// </summary>
        private void ThumbnailDone(int n, Bitmap tn)
        {
            if (tn != null)
            {
                thumbnails.Images.Add(tn);
                fileList.Items[n].ImageIndex = thumbnails.Images.Count - 1;
            }
        }

        private void AddClick(object sender, EventArgs e)
        {
            uploadResizer = new BitmapResizer(this, jpgFiles, uploadSize, new ResizeBitmapCallbackDelegate(ResizeDone));
            uploadResizer.Start();
        }

        private void ResizeDone(Collection<FileInfo> newAdded)
        {
            AddedFiles = newAdded;
            // Setting DialogResult on a modal form closes it, which also runs OnClosing and stops
            // the resizers.
            DialogResult = DialogResult.OK;
        }

        private void CancelClick(object sender, EventArgs e)
        {
            // Closing a modal form this way leaves DialogResult as Cancel and AddedFiles null.
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // a resizer still running would report to a closed form
            if (thumbResizer != null)
                thumbResizer.Stop();
            if (uploadResizer != null)
                uploadResizer.Stop();
            base.OnClosing(e);
        }
    }
}
