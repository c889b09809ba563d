using System;
using System.Windows.Forms;

namespace VisualEsse.UI
{
	/// <summary>
	/// Asks for the URL where the requested DMSP data will appear; Request hands it on to be
	/// polled until it answers.
	/// </summary>
	public class DMSPRequestForm : Form
	{
		public event RequestForDMSPEventHandler RequestForDMSP;

		private TextBox url = new TextBox();

		public DMSPRequestForm()
		{
			Text = "Request DMSP data";
			ClientSize = new System.Drawing.Size(420, 56);
			System.Windows.Forms.Label label = new System.Windows.Forms.Label();
			label.Text = "URL where the requested data will appear:";
			label.Dock = url.Dock = DockStyle.Top;
			Button request = new Button();
			request.Text = "Request";
			request.Dock = DockStyle.Bottom;
			request.Click += delegate
			{
				if (RequestForDMSP != null && url.Text.Length > 0)
					RequestForDMSP(this, new RequestForDMSPEventArgs(url.Text));
				Close();
			};
			Controls.Add(url);
			Controls.Add(label);
			Controls.Add(request);
		}
	}
}
