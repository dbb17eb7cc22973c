using System.Drawing;
using System.Windows.Forms;

namespace LecServerLoader
{
	partial class Form1
	{
		public ProgressBar progressBar1;
		private TextBox textBoxLocalIP;
		private TextBox textBoxTargetIP;
		private TextBox textBoxUserName;
		private TextBox textBoxPassword;
		private TextBox textBoxNewServer;
		private TextBox textBoxBackup;
		private CheckBox checkBoxPointToPoint;
		private Button buttonSearch;
		private Button buttonLoad;
		private Button buttonCancel;
		private ListBox listBoxControllers;
		private TextBox textBoxStatus;
		private ListBox listBoxMessages;

		private void InitializeComponent()
		{
			textBoxLocalIP = AddField("Local IP address", 12);
			textBoxTargetIP = AddField("Target IP address", 40);
			textBoxUserName = AddField("User name", 68);
			textBoxPassword = AddField("Password", 96);
			textBoxPassword.PasswordChar = '*';
			textBoxNewServer = AddField("New server folder", 124);
			textBoxBackup = AddField("Backup folder", 152);

			checkBoxPointToPoint = new CheckBox();
			checkBoxPointToPoint.Text = "Point-to-point network";
			checkBoxPointToPoint.SetBounds(130, 180, 200, 22);
			checkBoxPointToPoint.CheckedChanged += checkBoxPointToPoint_CheckedChanged;

			buttonSearch = AddButton("Search", 12);
			buttonSearch.Click += buttonSearch_Click;
			buttonLoad = AddButton("Load", 46);
			buttonLoad.Click += buttonLoad_Click;
			buttonCancel = AddButton("Cancel", 80);
			buttonCancel.Click += buttonCancel_Click;

			Label labelControllers = new Label();
			labelControllers.Text = "Controllers found";
			labelControllers.SetBounds(12, 210, 200, 18);
			listBoxControllers = new ListBox();
			listBoxControllers.SetBounds(12, 230, 200, 100);
			listBoxControllers.SelectedIndexChanged += listBoxControllers_SelectedIndexChanged;

			Label labelStatus = new Label();
			labelStatus.Text = "Status";
			labelStatus.SetBounds(224, 210, 200, 18);
			textBoxStatus = new TextBox();
			textBoxStatus.Multiline = true;
			textBoxStatus.ReadOnly = true;
			textBoxStatus.ScrollBars = ScrollBars.Vertical;
			textBoxStatus.SetBounds(224, 230, 324, 100);

			progressBar1 = new ProgressBar();
			progressBar1.SetBounds(12, 340, 536, 20);
			progressBar1.Maximum = 100;
			progressBar1.Step = 1;

			listBoxMessages = new ListBox();
			listBoxMessages.HorizontalScrollbar = true;
			listBoxMessages.SetBounds(12, 370, 536, 160);

			Controls.AddRange(new Control[] { checkBoxPointToPoint, labelControllers, listBoxControllers,
				labelStatus, textBoxStatus, progressBar1, listBoxMessages });
			ClientSize = new Size(560, 542);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			Text = "EC1000 Firmware Loader";
		}

		// A label and its text box, one row of the fields
		private TextBox AddField(string pstrLabel, int piTop)
		{
			Label label = new Label();
			label.Text = pstrLabel;
			label.SetBounds(12, piTop + 3, 115, 18);
			TextBox textBox = new TextBox();
			textBox.SetBounds(130, piTop, 300, 22);
			Controls.Add(label);
			Controls.Add(textBox);
			return textBox;
		}

		private Button AddButton(string pstrText, int piTop)
		{
			Button button = new Button();
			button.Text = pstrText;
			button.SetBounds(448, piTop, 100, 28);
			Controls.Add(button);
			return button;
		}
	}
}
