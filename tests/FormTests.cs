/*
 * Runs BatchAddForm and the two animation effects on real modal forms. Show pumps the dialog's
 * message loop while a timer polls a completion test, and Photos writes three image files to a
 * fresh temporary directory. Each test then checks the thumbnails, the resized output or the
 * recorded positions of a moving control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SkyBook;
using Xunit;

public class FormTests
{
    // Shows the form as a dialog; each timer tick calls done until it returns true or the seconds pass.
    private static DialogResult Show(Form form, double seconds, Func<bool> done)
    {
        // Starting the timer on Shown means polling begins only once the form is visible. The
        // deadline closes the form even if done never returns true, and that Close leaves the
        // result as Cancel.
        Timer timer = new Timer { Interval = 50 };
        DateTime end = DateTime.Now.AddSeconds(seconds);
        timer.Tick += delegate { if (done() || DateTime.Now > end) form.Close(); };
        form.Shown += delegate { timer.Start(); };
        DialogResult result = form.ShowDialog();
        timer.Stop();
        return result;
    }

    // An unsupported 32-bpp ARGB PNG, a small JPEG and a large 4:3 JPEG
    private static ArrayList Photos()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        ArrayList files = new ArrayList();
        foreach (var p in new[] { Tuple.Create("argb.png", 50, ImageFormat.Png), Tuple.Create("small.jpg", 100, ImageFormat.Jpeg), Tuple.Create("large.jpg", 1600, ImageFormat.Jpeg) })
        {
            string path = Path.Combine(dir, p.Item1);
            // Height is width × 3 / 4 in integer arithmetic: 50 gives 37, 100 gives 75 and 1600
            // gives 1200.
            using (Bitmap b = new Bitmap(p.Item2, p.Item2 * 3 / 4, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                b.Save(path, p.Item3);
            files.Add(new FileInfo(path));
        }
        return files;
    }

    [Fact]
    public void BatchAddFormShowsAThumbnailPerSupportedFile()
    {
        BatchAddForm form = new BatchAddForm(Photos());
        // The ListView is the form's only control.
        ListView list = (ListView)form.Controls[0];
        Show(form, 10, () => list.Items[2].ImageIndex >= 0);
        // The PNG gets no thumbnail, and the two JPEG thumbnails take images 0 and 1 in arrival
        // order.
        Assert.Equal(new[] { -1, 0, 1 }, list.Items.Cast<ListViewItem>().Select(i => i.ImageIndex));
    }

    [Fact]
    public void BatchAddFormAddResizesLargeFilesOnly()
    {
        ArrayList files = Photos();
        BatchAddForm form = new BatchAddForm(files);
        // Clicks Add as soon as the dialog shows; only ResizeDone's OK closes it before the 10 s
        // deadline, after which Show would return Cancel.
        form.Shown += delegate { form.Menu.MenuItems[0].PerformClick(); };
        Assert.Equal(DialogResult.OK, Show(form, 10, () => false));

        // The large file is expected to be resized beside the original with .jpg appended,
        // 1600×1200 fitted into 640×640 as 640×480. The two smaller files are expected back
        // unchanged.
        string large = ((FileInfo)files[2]).FullName + ".jpg";
        Assert.Equal(new[] { ((FileInfo)files[0]).FullName, ((FileInfo)files[1]).FullName, large }, form.AddedFiles.Select(f => f.FullName));
        using (Bitmap resized = new Bitmap(large))
            Assert.Equal(new Size(640, 480), resized.Size);
    }

    private static Point Centre(Control c)
    {
        return new Point(c.Left + c.Width / 2, c.Top + c.Height / 2);
    }

    [Theory]
    [InlineData(AnimatedMotions.Linear, 30, 60)]
    [InlineData(AnimatedMotions.Accelerated, 10, 40)]
    [InlineData(AnimatedMotions.Decelerated, 50, 80)]
    public void MoveTakesTheCentreToTheEndInStepsTicks(AnimatedMotions motion, int x1, int x2)
    {
        Form form = new Form();
        Button ctrl = new Button { Size = new Size(20, 10) };
        form.Controls.Add(ctrl);
        List<Point> centres = new List<Point>();
        int events = 0;
        // The button is 20 wide, so its centre x is Left + 10; each location change records the
        // centre.
        ctrl.LocationChanged += delegate { centres.Add(Centre(ctrl)); };
        MoveAnimatedEffect move = new MoveAnimatedEffect();
        move.StateChangedEvent += delegate { events++; };
        form.Shown += delegate { move.Move(ctrl, 0, 50, 90, 62, 3, motion); };
        Show(form, 2, () => false);

        // The x values match Precalculate for 0 to 90 in 3 steps, after a first centre at 0. One
        // StateChangedEvent is expected for the whole move.
        Assert.Equal(new[] { 0, x1, x2, 90 }, centres.Select(p => p.X));
        Assert.Equal(62, centres.Last().Y);
        Assert.Equal(1, events);
    }

    [Fact]
    public void NudgeSwingsWithShrinkingAmplitudeAndEndsWhereItBegan()
    {
        Form form = new Form();
        Button ctrl = new Button { Location = new Point(100, 50) };
        form.Controls.Add(ctrl);
        // Starts with 0 so the first recorded move has a previous position to compare with.
        List<int> xs = new List<int> { 0 };
        ctrl.LocationChanged += delegate { xs.Add(ctrl.Left - 100); };
        form.Shown += delegate { new NudgeAnimatedEffect(ctrl, 10, 3, AnimatedMotions.Linear, NudgeDirection.Left); };
        Show(form, 4, () => false);

        // the turning points of the swings, then the last position
        List<int> turns = xs.Where((x, i) => i > 0 && i < xs.Count - 1 && (x - xs[i - 1]) * (xs[i + 1] - x) < 0).ToList();
        // The swings are expected to turn at 10, -5 and 2 pixels from the start and to come to
        // rest at 0.
        Assert.Equal(new[] { 10, -5, 2 }, turns);
        Assert.Equal(0, xs.Last());
    }
}
