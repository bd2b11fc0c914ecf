/*
 * A minimal text editor window: one multiline text box fills the form, and a second command-line
 * argument names the file, which is loaded if it exists. Ctrl+S saves, asking with a save dialog
 * only while no name is set, and construction and each save set the title from that name.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// TU-Note 簡易テキストエディタ
/// </summary>
class TUNote : Form
{
	TextBox mText;				// 編集領域
	string mFileName = null;	// ファイル名

	public TUNote(string[] args)
	{
		ClientSize = new Size(640, 480);

		mText = new TextBox();
		mText.Multiline = true;
		mText.AcceptsTab = true;
		mText.WordWrap = false;
		mText.ScrollBars = ScrollBars.Both;
		mText.Dock = DockStyle.Fill;
		Controls.Add(mText);

		// args
		if (args.Length > 1)
		{
			// A name for a file that does not exist is still kept, so the first save creates it
			// without showing a dialog.
			mFileName = args[1];
			if (File.Exists(mFileName))
				mText.Text = File.ReadAllText(mFileName);
		}
		renewText();
	}

	protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
	{
		// Ctrl ＋ S
		if (keyData == (Keys.Control | Keys.S))
		{
			save();
			return true;
		}
		return base.ProcessCmdKey(ref msg, keyData);
	}

	/// <summary>
	/// 保存
	/// </summary>
	void save()
	{
		if (mFileName == null)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Title = "保存";
			if (saveFileDialog.ShowDialog() != DialogResult.OK)
				return;
			mFileName = saveFileDialog.FileName;
		}
		File.WriteAllText(mFileName, mText.Text);
		renewText();
	}

	/// <summary>
	/// ファイル名を返す
	/// </summary>
	string getFileName()
	{
		if (mFileName == null)
		{
			return "(無題)";
		}
		return mFileName;
	}

	/// <summary>
	/// タイトルの再設定
	/// </summary>
	void renewText()
	{
		Text = getFileName() + " - TU-Note";
	}
}
