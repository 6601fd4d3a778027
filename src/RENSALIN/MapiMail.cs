/*
 * Sends an e-mail through the Simple MAPI call MAPISendMail, which opens the default mail client's
 * compose dialog with recipients, subject, body and attachments filled in. SendMail calls
 * _SendMail; if that throws, it waits 500 ms and tries once more before showing an error box.
 * _SendMail copies recipients and attachment paths into unmanaged arrays of MAPI structures, makes
 * the call, reports failure codes other than user cancel, and frees the arrays. SendMail returns 0
 * whatever happens, so callers cannot tell from it whether mail went out.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace RENSALIN
{
    public class MapiMail
    {
        #region Constants
        /// <summary>
        /// Return codes and flag values of the Simple MAPI interface. Only success, user abort, the
        /// recipient classes and the dialog and logon flags are used below.
        /// </summary>
        private const Int32 SUCCESS_SUCCESS = 0;
        private const Int32 MAPI_USER_ABORT = 1;
        private const Int32 MAPI_E_USER_ABORT = 1;
        private const Int32 MAPI_E_FAILURE = 2;
        private const Int32 MAPI_E_LOGIN_FAILURE = 3;
        private const Int32 MAPI_E_LOGON_FAILURE = 3;
        private const Int32 MAPI_E_DISK_FULL = 4;
        private const Int32 MAPI_E_INSUFFICIENT_MEMORY = 5;
        private const Int32 MAPI_E_BLK_TOO_SMALL = 6;
        private const Int32 MAPI_E_TOO_MANY_SESSIONS = 8;
        private const Int32 MAPI_E_TOO_MANY_FILES = 9;
        private const Int32 MAPI_E_TOO_MANY_RECIPIENTS = 10;
        private const Int32 MAPI_E_ATTACHMENT_NOT_FOUND = 11;
        private const Int32 MAPI_E_ATTACHMENT_OPEN_FAILURE = 12;
        private const Int32 MAPI_E_ATTACHMENT_WRITE_FAILURE = 13;
        private const Int32 MAPI_E_UNKNOWN_RECIPIENT = 14;
        private const Int32 MAPI_E_BAD_RECIPTYPE = 15;
        private const Int32 MAPI_E_NO_MESSAGES = 16;
        private const Int32 MAPI_E_INVALID_MESSAGE = 17;
        private const Int32 MAPI_E_TEXT_TOO_LARGE = 18;
        private const Int32 MAPI_E_INVALID_SESSION = 19;
        private const Int32 MAPI_E_TYPE_NOT_SUPPORTED = 20;
        private const Int32 MAPI_E_AMBIGUOUS_RECIPIENT = 21;
        private const Int32 MAPI_E_AMBIG_RECIP = 21;
        private const Int32 MAPI_E_MESSAGE_IN_USE = 22;
        private const Int32 MAPI_E_NETWORK_FAILURE = 23;
        private const Int32 MAPI_E_INVALID_EDITFIELDS = 24;
        private const Int32 MAPI_E_INVALID_RECIPS = 25;
        private const Int32 MAPI_E_NOT_SUPPORTED = 26;

        private const Int32 MAPI_ORIG = 0;
        private const Int32 MAPI_TO = 1;
        private const Int32 MAPI_CC = 2;
        private const Int32 MAPI_BCC = 3;

        private const Int32 MAPI_LOGON_UI = 0x00000001;
        private const Int32 MAPI_NEW_SESSION = 0x00000002;
        private const Int32 MAPI_FORCE_DOWNLOAD = 0x00001000;
        private const Int32 MAPI_LOGOFF_SHARED = 0x00000001;
        private const Int32 MAPI_LOGOFF_UI = 0x00000002;
        private const Int32 MAPI_DIALOG = 0x00000008;
        private const Int32 MAPI_UNREAD_ONLY = 0x00000020;
        private const Int32 MAPI_GUARANTEE_FIFO = 0x00000100;
        private const Int32 MAPI_ENVELOPE_ONLY = 0x00000040;
        private const Int32 MAPI_PEEK = 0x00000080;
        private const Int32 MAPI_BODY_AS_FILE = 0x00000200;
        private const Int32 MAPI_SUPPRESS_ATTACH = 0x00000800;
        private const Int32 MAPI_AB_NOMODIFY = 0x00000400;

        private const Int32 MAPI_OLE = 0x00000001;
        private const Int32 MAPI_OLE_STATIC = 0x00000002;

        private const Int32 MAPI_UNREAD = 0x00000001;
        private const Int32 MAPI_RECEIPT_REQUESTED = 0x00000002;
        private const Int32 MAPI_SENT = 0x00000004;
        #endregion
        #region "Declarations"
        /// <summary>
        /// These three classes mirror the native Simple MAPI structures field for field. Sequential
        /// layout keeps that order, and their string fields are marshalled as ANSI pointers by
        /// default.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }
        #endregion // Declarations
        #region "Methods"

        /// <summary>
        /// The message class is passed by reference, so MAPI receives a pointer to a native
        /// MapiMessage. A zero session makes MAPI log on just for this call.
        /// </summary>
        [DllImport("MAPI32.DLL")]
        static extern Int32 MAPISendMail(IntPtr sess, IntPtr hwnd, MapiMessage message, Int32 flg, Int32 rsv);
        public static Int32 SendMail(string[] to, string[] cc, string[] bcc, string subj, string message, String[] files)
        {
            try
            {
                _SendMail(to, cc, bcc, subj, message, files);
            }
            catch
            {
                // If the first attempt throws, for example because MAPI32.DLL cannot be loaded, it
                // gets one retry after half a second.
                Thread.Sleep(500);
                try
                {
                    _SendMail(to, cc, bcc, subj, message, files);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Fehler beim Versenden der eMail");
                }
            }
            return 0;
        }

        private static Int32 _SendMail(string[] to, string[] cc, string[] bcc, string subj, string message, String[] files)
        {
            MapiMessage msg = new MapiMessage();
            MapiRecipDesc rec = new MapiRecipDesc();
            MapiFileDesc fileatt = new MapiFileDesc();

            // Null arguments become empty, so the counts and loops below work without further
            // checks.
            if (to == null) to = new string[0];
            if (cc == null) cc = new string[0];
            if (bcc == null) bcc = new string[0];
            if (subj == null) subj = "";
            if (message == null) message = "";
            if (files == null) files = new string[0];

            long ptr = 0;
            int size = Marshal.SizeOf(typeof(MapiRecipDesc));
            int count = to.Length + cc.Length + bcc.Length;

            // One block holds all recipients back to back: To first, then Cc, then Bcc. The single
            // rec object is rewritten and copied into each slot, and ptr advances by the struct
            // size.
            IntPtr pRecipients = Marshal.AllocHGlobal(size * count);
            ptr = (long)pRecipients;

            foreach (string t in to)
            {
                rec.address = t;
                rec.recipClass = MAPI_TO;
                // false because the slot is fresh memory with no earlier structure to release.
                // Only address and class are set; the display name stays null.
                Marshal.StructureToPtr(rec, (System.IntPtr)ptr, false);
                ptr += size;
            }
            foreach (string t in cc)
            {
                rec.address = t;
                rec.recipClass = MAPI_CC;
                Marshal.StructureToPtr(rec, (System.IntPtr)ptr, false);
                ptr += size;
            }
            foreach (string t in bcc)
            {
                rec.address = t;
                rec.recipClass = MAPI_BCC;
                Marshal.StructureToPtr(rec, (System.IntPtr)ptr, false);
                ptr += size;
            }


            msg.recips = pRecipients;
            msg.recipCount = count;
            msg.subject = subj;
            msg.noteText = message;

            size = Marshal.SizeOf(typeof(MapiFileDesc));
            count = files.Length;

            // With no files this is a zero-size block. The message then gets a null file pointer,
            // but the block is still freed below.
            IntPtr pFiles = Marshal.AllocHGlobal(size * count);
            ptr = (long)pFiles;

            foreach (string f in files)
            {
                fileatt.path = f;
                fileatt.name = Path.GetFileName(f);
                // -1 leaves the attachment's placement to the mail client instead of fixing a
                // character position in the body.
                fileatt.position = -1;
                Marshal.StructureToPtr(fileatt, (System.IntPtr)ptr, false);
                ptr += size;
            }
            msg.files = (count == 0 ? (IntPtr)0 : pFiles);
            msg.fileCount = count;

            // MAPI_DIALOG shows the compose window and MAPI_LOGON_UI lets MAPI ask for a logon.
            // Both handles are zero, so the dialog has no owner window.
            Int32 rc = MAPISendMail(new IntPtr(0), new IntPtr(0), msg, MAPI_DIALOG | MAPI_LOGON_UI, 0);

            // A return of 1 means the user closed the dialog without sending, which is not
            // reported as an error.
            if (rc != SUCCESS_SUCCESS && rc != MAPI_USER_ABORT)
            {
                MessageBox.Show("Fehler beim Versenden der eMail");
            }
            // The arrays are freed only after MAPISendMail returns, because MAPI reads them during
            // the call.
            Marshal.FreeHGlobal(pRecipients);
            Marshal.FreeHGlobal(pFiles);

            msg = null;
            rec = null;
            fileatt = null;

            return 0;
        }

        #endregion
    }
}
