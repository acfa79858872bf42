/*
 * Windows Forms window that manages site data through LocalProvider. The constructor picks the
 * novel table from the CMS version, builds two side-by-side lists above a button row, and loads
 * every novel. The novels and chapters arrays are kept in the same order as the list items, so a
 * selected index points straight at an entry. Choosing a novel reloads its chapters. After a
 * deletion both lists are reloaded, and the same novel is selected again after a chapter deletion.
 * Configs.LoadConfigs must run before the form is built, because the constructor reads
 * Configs.BaseConfig.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NovelSpider.Config;
using NovelSpider.Entity;
using NovelSpider.Local.Torrivel;

namespace NovelAdmin
{
	/// <summary>
	/// 数据管理台：列出站点的小说及所选小说的章节，删除小说、删除章节、重新生成章节页、关键词拼音化
	/// </summary>
	public class 数据管理台 : Form
	{
		private readonly LocalProvider provider;

		/// <summary> 小说表，与 GetNovelInfo 相同：1.8 及以上为 s_article，以下为 jieqi_article_article </summary>
		private readonly string novelTable;

		/// <summary>
		/// Both arrays start empty, so no list code indexes a null array before the first load.
		/// </summary>
		private NovelInfo[] novels = new NovelInfo[0];
		private ChapterInfo[] chapters = new ChapterInfo[0];
		private readonly ListBox novelList = new ListBox { Name = "novelList", Dock = DockStyle.Fill, IntegralHeight = false };
		private readonly ListBox chapterList = new ListBox { Name = "chapterList", Dock = DockStyle.Fill, IntegralHeight = false };

		public 数据管理台()
		{
			// 设置已由 Configs.LoadConfigs() 读入
			provider = new LocalProvider();
			// Example: version 3.4 gives s_article and 1.5 gives jieqi_article_article. A version
			// name that does not start with digits counts as 1.8 and gives s_article.
			novelTable = Configs.BaseConfig.CmsVersionNumber >= 1.8 ? "s_article" : "jieqi_article_article";

			Text = "数据管理台";
			ClientSize = new Size(760, 480);
			TableLayoutPanel lists = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };
			lists.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
			lists.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
			// Row 0 fits the labels, and row 1 gives all the remaining height to the lists.
			lists.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			lists.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			lists.Controls.Add(new Label { Text = "小说", AutoSize = true }, 0, 0);
			lists.Controls.Add(new Label { Text = "章节", AutoSize = true }, 1, 0);
			lists.Controls.Add(novelList, 0, 1);
			lists.Controls.Add(chapterList, 1, 1);

			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
			buttons.Controls.Add(NewButton("deleteNovelButton", "删除小说", DeleteNovel));
			buttons.Controls.Add(NewButton("deleteChapterButton", "删除章节", DeleteChapter));
			buttons.Controls.Add(NewButton("createChapterButton", "生成章节页", CreateChapter));
			// PinyinHua is called with an empty string and does not depend on the selection.
			buttons.Controls.Add(NewButton("pinyinButton", "关键词拼音化", (sender, e) => provider.PinyinHua("")));

			Controls.Add(lists);
			Controls.Add(buttons);
			// Setting SelectedIndex in LoadNovels also raises this event.
			novelList.SelectedIndexChanged += (sender, e) => LoadChapters();
			LoadNovels(0);
		}

		private static Button NewButton(string name, string text, EventHandler click)
		{
			Button button = new Button { Name = name, Text = text, AutoSize = true };
			button.Click += click;
			return button;
		}

		/// <summary>
		/// 读入小说列表，有 selectId 这本小说时选中它
		/// </summary>
		private void LoadNovels(int selectId)
		{
			// Reads the whole table again on every call.
			novels = provider.GetNovelList("select * from " + novelTable + " order by articleid");
			novelList.BeginUpdate();
			novelList.Items.Clear();
			foreach (NovelInfo novel in novels)
			{
				// Fields are separated by ideographic spaces.
				novelList.Items.Add(novel.PutID + "　" + novel.Name + "　" + novel.Author);
			}
			novelList.EndUpdate();
			// FindIndex returns -1 when no novel has selectId, and -1 clears the selection.
			// Calling LoadNovels(0) therefore leaves nothing selected unless some novel has PutID
			// 0.
			novelList.SelectedIndex = Array.FindIndex(novels, n => n.PutID == selectId);
			LoadChapters();
		}

		private void LoadChapters()
		{
			// With no novel selected, the array is emptied so chapterList and chapters stay in
			// step.
			chapters = novelList.SelectedIndex < 0 ? new ChapterInfo[0] : provider.GetChapterList(novels[novelList.SelectedIndex].PutID);
			chapterList.BeginUpdate();
			chapterList.Items.Clear();
			foreach (ChapterInfo chapter in chapters)
			{
				chapterList.Items.Add(chapter.PutID + "　" + chapter.VolumeName + "　" + chapter.ChapterName);
			}
			chapterList.EndUpdate();
		}

		/// <summary>
		/// Shows a prompt and returns null when nothing is selected, and every caller checks for
		/// null.
		/// </summary>
		private NovelInfo SelectedNovel()
		{
			if (novelList.SelectedIndex < 0)
			{
				MessageBox.Show("请先选择小说", Text);
				return null;
			}
			return novels[novelList.SelectedIndex];
		}

		private ChapterInfo SelectedChapter()
		{
			if (chapterList.SelectedIndex < 0)
			{
				MessageBox.Show("请先选择章节", Text);
				return null;
			}
			return chapters[chapterList.SelectedIndex];
		}

		private void DeleteNovel(object sender, EventArgs e)
		{
			NovelInfo novel = SelectedNovel();
			if (novel != null)
			{
				provider.DeteleNovel(novel.PutID);
				// Passing 0 leaves no novel selected after the deletion.
				LoadNovels(0);
			}
		}

		private void DeleteChapter(object sender, EventArgs e)
		{
			NovelInfo novel = SelectedNovel();
			// The chapter is asked for only when a novel is selected, so at most one prompt
			// appears.
			ChapterInfo chapter = novel == null ? null : SelectedChapter();
			if (chapter != null)
			{
				// 删除章节文件和记录，并重新生成前后章节页
				provider.DeleteChapter(novel, novel.PutID, chapter.PutID, true, false);
				// Reloads from the database and selects this novel again, so the chapter list
				// shows the result of the deletion.
				LoadNovels(novel.PutID);
			}
		}

		private void CreateChapter(object sender, EventArgs e)
		{
			NovelInfo novel = SelectedNovel();
			ChapterInfo chapter = novel == null ? null : SelectedChapter();
			if (chapter != null)
			{
				provider.CreateChapter(novel, chapter);
			}
		}
	}
}
