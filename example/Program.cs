/*
 * Opens both services on the account file named first and issues requests through one
 * AsyncMobileRequest strictly one after another. Each request is waited on until it leaves Pending
 * before the next one is issued. When photo paths follow, it ends with the batch-add dialog.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Facebook.Components;
using SkyBook;

// Example.exe ACCOUNT.xml "status text" [photo.jpg ...]: sets the status, lists inbox page 0 and,
// given photos, opens the batch-add dialog on them and prints the files it returns.
class Program
{
    /// <summary>
    /// Polls every 50 ms until the status is Done or Failed; there is no time limit on the wait.
    /// </summary>
    static void Wait(AsyncMobileRequest amr)
    {
        while (amr.IsDone() == MobileReqStatus.Pending)
            Thread.Sleep(50);
    }

    /// <summary>
    /// Windows Forms expects a single-threaded apartment on the thread that runs the modal dialog
    /// below.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        AsyncMobileRequest amr = new AsyncMobileRequest(new FacebookMobileService(args[0]), new FacebookService(args[0]));

        amr.NewRequest(MobileReqType.SetStatus, args[1], new FMSSetStatusDelegate((ok, r) => Console.WriteLine("status set: " + ok + " (" + r + ")")));
        // The next request is issued only after this one has finished, so the printed lines come
        // in request order.
        Wait(amr);

        amr.NewRequest(MobileReqType.GetInbox, 0, new GetInboxDelegate((messages, r) =>
        {
            Console.WriteLine("inbox (" + r + "):");
            if (messages != null)
                foreach (var m in messages)
                    Console.WriteLine("  " + m.From + ": " + m.Subject + " - " + m.Text);
        }));
        Wait(amr);

        if (args.Length > 2)
        {
            ArrayList photos = new ArrayList();
            for (int i = 2; i < args.Length; i++)
                photos.Add(new FileInfo(args[i]));
            BatchAddForm form = new BatchAddForm(photos);
            // AddedFiles is set only together with DialogResult.OK, so it is read only on that
            // result; Cancel leaves it null.
            if (form.ShowDialog() == DialogResult.OK)
                foreach (FileInfo fi in form.AddedFiles)
                    Console.WriteLine("to add: " + fi.FullName);
        }
    }
}
