/*
 * Reads one length-prefixed UTF-8 message from standard input, appends it with the user name and
 * the current date and time to a log file, then splits it on commas into three fields. The third
 * field picks the action: a file path from the first field or a directory path from the second is
 * checked for existence and passed to Process.Start, and any failure is shown in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;

namespace HipChatNativeClient
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class Startup : Application
    {

        const string OPENFILE_COMMAND = "openfile";
        const string OPENDIR_COMMAND = "opendir";

        [STAThread]
        public static void Main()
        {
            // Standard input stream
            Stream str = Console.OpenStandardInput();

			// Begin reading the content: 4 bytes of length, then the message
			BinaryReader reader = new BinaryReader(str);
			byte[] length = reader.ReadBytes(4);
			// BitConverter reads the 4-byte prefix in the machine's byte order; if the stream ends
			// before 4 bytes, no body is read, the message is empty, and the field-count check
			// below rejects it.
			byte[] buffer = reader.ReadBytes(length.Length == 4 ? BitConverter.ToInt32(length, 0) : 0);

			// Chrome message data, read whole
			char[] content = System.Text.Encoding.UTF8.GetChars(buffer);

			// Convert chars to a string
			string message = new string(content);

			// Create a buffer to append some important information
			// which we write to a file
			StringBuilder messageBuffer = new StringBuilder(Environment.UserName);
            messageBuffer.Append(" ");
			messageBuffer.Append(DateTime.Now.ToShortDateString());
			messageBuffer.Append(" ");
			messageBuffer.Append(DateTime.Now.ToLongTimeString());
			messageBuffer.Append(" ");
			messageBuffer.Append(message);

			Directory.CreateDirectory("c:\\temp");
			// Passing true opens the file in append mode, so each run adds one line instead of
			// overwriting the log.
			using (StreamWriter outputFile = new StreamWriter("c:\\temp\\out.txt", true))
			{
				outputFile.WriteLine(messageBuffer.ToString());
			}
		
			// Exactly three fields are required, so a path that itself contains a comma fails this
			// check.
			string[] parameters = message.Split(',');
			if (parameters.Length != 3)
			{
				MessageBox.Show("Invalid parameters passed from Chrome.  Please check log");
			}
            else if (parameters[2].Contains(OPENFILE_COMMAND))
            {
                // The first eight characters are dropped before trimming, so an opening quote
                // counts among them; a trailing quote is then removed and doubled backslashes are
                // collapsed, so C:\\a.txt becomes C:\a.txt.
                string url = parameters[0].Substring(8);
		        OpenFile(url.Trim('"').Replace("\\\\", "\\"));
            }
            else if (parameters[2].Contains(OPENDIR_COMMAND))
            {
                // Same cleanup as the file branch, but six leading characters are dropped from the
                // second field.
                string dirName = parameters[1].Substring(6);
                OpenDir(dirName.Trim('"').Replace("\\\\", "\\"));
            }
            else
			{
				MessageBox.Show("Invalid command passed from Chrome.  Please check log");
			}
		}

		static void OpenFile(string fileName)
		{
			if (!File.Exists(fileName)) 
            {
                MessageBox.Show("Cannot find file: " + fileName);
			}
			else 
            {
                try
                {
					Process.Start(fileName);
                }
                catch(Exception e) 
                {
					MessageBox.Show(e.Message);
                }
			}
		}

        static void OpenDir(string dirName)
        {
            if (!Directory.Exists(dirName))
            {
                MessageBox.Show("Cannot find directory: " + dirName);
                return;
            }

            try
            {
                Process.Start(dirName);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Creates the application, loads its XAML resources and blocks in Run until the
        /// application exits.
        /// </summary>
        static void ShowWindow()
        {
            Startup instance = new Startup();
            instance.InitializeComponent();
            instance.Run();
        }
    }
}
