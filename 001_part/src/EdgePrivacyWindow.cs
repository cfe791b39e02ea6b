/*
 * Simulates a browser settings window in which every toggle, choice and site list is a string
 * stored under a key in the settings dictionary, which is saved as JSON in the workspace
 * directory. The window has two modes. When qualemexPages is loaded, the RenderQualemex and
 * OpenQualemex methods build the pages and in-window dialogs. Otherwise the simpler Profile,
 * Privacy, Startup, OtherSettings and ShowClearDataDialog pages are used. Navigate and MoveHistory
 * set page and call Render, which clears the sheet panel and rebuilds it. Every change goes
 * through Save or SaveChanges, and reads go through Preference, which falls back to the question's
 * criteria.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;

/// <summary>
/// The constructor's environment check fixes the mode once: qualemexPages stays null for the simple
/// mode, and most methods branch on that null test to choose layout, sizes and reachable pages.
/// </summary>
internal sealed class EdgePrivacyWindow : Form {
  /// <summary>
  /// These engines come first in the address-bar engine list, so index 0 is what EdgeChoice selects
  /// when no saved or criterion value matches.
  /// </summary>
  static readonly string[] SearchDefaults = new[] { "必应（推荐，默认）", "百度", "搜狗", "360", "Google", "神马" };
  const string DownloadMenuCaption = "下载开始时显示下载菜单";
  const string DeveloperToolsCaption = "使用 F12 键打开开发人员工具";
  const string ImportTitle = "导入浏览器数据";
  const string ImportPicker = "选择要导入的内容";
  /// <summary>
  /// The same route is written into the address bar by OpenQualemexCookies and matched by
  /// TryQualemexSiteRoute, so typing it reopens the cookie page.
  /// </summary>
  const string CookieRoute = "edge://settings/content/cookies";
  /// <summary>
  /// Both imports are used only by DragSurface. A missing entry point or DLL is caught there and
  /// simply skips the drag.
  /// </summary>
  [DllImport("user32.dll")] static extern bool ReleaseCapture();
  [DllImport("user32.dll")] static extern IntPtr SendMessage(IntPtr handle, int message, IntPtr wp, IntPtr lp);
  /// <summary>
  /// The order is relied on by index elsewhere. ShowClearDataDialog pairs each entry with its
  /// details text and tests indices 0 and 3, the qualemex clear dialog appends entries from index 5
  /// on, and the close options use keys closeClear0 to closeClear6 and relabel index 5.
  /// </summary>
  static readonly string[] ClearItems = {"浏览历史记录","下载历史记录","Cookie 和其他站点数据","缓存的图像和文件","密码","自动填充表单数据","站点权限"};
  static readonly string[] TimeRanges = {"过去一小时","过去 24 小时","过去 7 天","过去 4 周","所有时间"};
  /// <summary>
  /// Each name yields one row on the site permissions page, its stored key is "permission:" plus
  /// the name, and PermissionMode decides its default state.
  /// </summary>
  static readonly string[] PermissionNames = {"位置","摄像头","麦克风","运动或光传感器","通知","JavaScript","图像","弹出窗口和重定向","侵入性广告","后台同步","自动下载","协议处理程序","MIDI 设备控制和重新编程","缩放级别","USB 设备","串行端口","文件编辑","PDF 文档","画中画控件","放大图像","手写转文本","受保护的内容 ID","剪切板","付款处理程序","媒体自动播放","不安全的内容","虚拟现实","增强现实","你的设备使用","应用程序链接","窗口管理","字体"};
  /// <summary>
  /// Only these four permissions have their own address suffix. OpenQualemexPermission writes the
  /// route into the address bar and TryQualemexSiteRoute maps it back to the permission.
  /// </summary>
  static readonly Dictionary<string,string> PermissionPaths = new Dictionary<string,string>{{"位置","location"},{"摄像头","camera"},{"麦克风","microphone"},{"字体","localFonts"}};
  /// <summary>
  /// These are three cookie site lists kept mutually exclusive by CookieSiteCard. Their order must
  /// match the titles and descriptions arrays in OpenQualemexCookies, which are indexed by the same
  /// n.
  /// </summary>
  static readonly string[] CookieKeys = {"cookieBlock","cookiePermit","cookieClearOnExit"};
  static readonly Color Canvas=Color.FromArgb(247,247,247), Bar=Color.FromArgb(206,206,206), Line=Color.FromArgb(223,223,223), Blue=Color.FromArgb(0,120,212), Ink=Color.FromArgb(32,32,32);
  /// <summary>
  /// Pages, Paths and Icons are parallel arrays indexed by page. In the simple mode only the first
  /// Pages.Length - 2 entries are reachable, through the sidebar and the address bar.
  /// </summary>
  static readonly string[] Pages={"个人资料","隐私、搜索和服务","外观","开始、主页和新建标签页","共享、复制和粘贴","Cookie 和网站权限","默认浏览器","下载","家庭安全","语言","打印机","系统","重置设置","手机和其他设备","关于 Microsoft Edge","侧栏","辅助功能"};
  static readonly string[] Paths={"profiles","privacy","appearance","startHomeNTP","shareCopyPaste","content","defaultBrowser","downloads","family","languages","printing","system","reset","devices","help","sidebar","accessibility"};
  static readonly string[] Icons={"\uE77B","\uE72E","\uE790","\uE78A","\uE72D","\uE713","\uE774","\uE896","\uE716","\uE8C1","\uE749","\uE770","\uE777","\uE8EA","\uE774","\uE89F","\uE776"};
  /// <summary>
  /// previous is a copy of the answers array, so ShowClearDataDialog can overwrite its first three
  /// entries without touching the caller's array. reference decides what the clear dialog saves and
  /// whether SaveChanges writes the ordered values file.
  /// </summary>
  readonly string directory; readonly JavaScriptSerializer json; readonly string[] previous; readonly bool reference;
  /// <summary>
  /// qualemexPage is the open sub-section of the current page, or null for its top level.
  /// qualemexDialog holds the single in-window dialog panel, if any.
  /// </summary>
  readonly QualemexSettingPage[] qualemexPages; QualemexSettingPage qualemexPage; Panel qualemexDialog; readonly Criterion[] criteria; readonly Image banner;
  readonly Panel tabs=new Panel(),toolbar=new Panel(),sidebar=new Panel(),scroll=new Panel(),sheet=new Panel(),navList=new Panel();
  /// <summary>
  /// links is indexed by page number, not by sidebar row, so entries for pages not in the sidebar
  /// order stay null and Render skips them.
  /// </summary>
  readonly TextBox address=new TextBox(),search=new TextBox(); readonly List<int> history=new List<int>(); readonly Button[] links=new Button[Pages.Length];
  /// <summary>
  /// page starts at -1 so the first LayoutPage call does not render before Navigate(0). cursor
  /// indexes history and is -1 while history is empty.
  /// </summary>
  Button back, forward; int page=-1,cursor=-1,contentWidth; readonly Dictionary<string,string> settings;
  string SettingsFile{get{return Path.Combine(directory,"Edge本题偏好.json");}}
  /// <summary>
  /// The lower-case property names become the JSON keys when JavaScriptSerializer stores the engine
  /// list under practiceSearchEngines.
  /// </summary>
  sealed class PracticeSearchEngine { public string title { get; set; } public string shortcut { get; set; } public string url { get; set; } }
  /// <summary>
  /// Builds the clear-data dialog for either the normal or the Internet Explorer section. The IE
  /// variant has no time range, no link button and a shorter action bar and frame.
  /// </summary>
  void OpenQualemexClearDialog(QualemexSettingPage section) {
    bool internetExplorer = section.title == "清除 Internet Explorer 的浏览数据";
    Panel frame = CreateQualemexDialog(internetExplorer ? section.title : "删除浏览数据"); Control title = frame.Controls[0];
    // Single requires the section to have exactly one field of kind "multi". That field's key
    // stores the checked items joined with '|'.
    QualemexSettingField content = section.fields.Single(field => field.kind == "multi");
    // An empty preference splits into one empty entry, so no named option starts checked.
    string[] checkedItems = Preference(content.key, "").Split(new[] { '|' });
    CheckedListBox checks = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false, BorderStyle = BorderStyle.None, Name = "field-" + content.key, AccessibleName = content.label, Font = new Font(Font.FontFamily, 15, GraphicsUnit.Pixel) };
    foreach (string option in content.options) { string selected = option; checks.Items.Add(selected, checkedItems.Contains(selected)); }
    if (!internetExplorer) {
      // Only ClearItems from index 5 on are appended here. The earlier items are expected to come
      // from the field's own options.
      foreach (string selected in ClearItems.Skip(5)) checks.Items.Add(selected, checkedItems.Contains(selected));
      checks.Items.Add("以前版本的 Microsoft Edge 中的所有数据", checkedItems.Contains("以前版本的 Microsoft Edge 中的所有数据"));
      checks.Items.Add("媒体基础数据", checkedItems.Contains("媒体基础数据"));
    }
    // The list sits in a fill-docked body. Its final position in the z-order is set further down,
    // once all docked panels exist.
    Panel body = new Panel { Dock = DockStyle.Fill, Padding = new Padding(20, 7, 20, 4) }; body.Controls.Add(checks); frame.Controls.Add(body); body.SendToBack();
    ComboBox time = null;
    if (!internetExplorer) {
      // The clearPeriod field supplies the label and options of the time combo, which is saved
      // only when the confirm button is pressed.
      QualemexSettingField range = section.fields.Single(field => field.key == "clearPeriod");
      Panel rangePanel = new Panel { Dock = DockStyle.Top, Height = 67 };
      LabelAt(rangePanel, "时间范围", 20, 0, 190, 25, 13); time = EdgeChoice(rangePanel, range.label, range.key, range.options, 20, 28, frame.Width - 42); frame.Controls.Add(rangePanel);
    }
    // The action bar is taller when it must also hold the IE link button. With a 410-pixel frame,
    // half is (410-52)/2 = 179, so the cancel button starts at 210.
    Panel actions = new Panel { Height = internetExplorer ? 60 : 98, Dock = DockStyle.Bottom }; int half = (frame.Width - 52) / 2;
    if (!internetExplorer) { Button ieButton = ButtonAt(actions, "清除 Internet Explorer 模式的浏览数据", new Rectangle(16, 3, frame.Width - 37, 32), delegate { OpenQualemexSection("清除 Internet Explorer 的浏览数据"); }, Color.White); ieButton.TextAlign = ContentAlignment.MiddleLeft; ieButton.ForeColor = Blue; }
    int y = internetExplorer ? 12 : 49;
    Button confirm = ButtonAt(actions, section.save, new Rectangle(20, y, half, 34), delegate {
      // The checked items are saved as one '|'-joined string under the field's key. clearPeriod is
      // added only when the time combo exists, and both go through one SaveChanges call.
      Dictionary<string,string> changes = new Dictionary<string,string>{{ content.key, string.Join("|", checks.CheckedItems.Cast<string>()) }}; if (time != null) changes.Add("clearPeriod", time.Text); SaveChanges(changes); CloseQualemexDialog();
    }, Blue);
    confirm.ForeColor = Color.White; ButtonAt(actions, "取消", new Rectangle(half + 31, y, half, 34), CloseQualemexDialog, Canvas, true);
    // The confirm button is disabled and drawn in a pale blue when nothing is checked, so an empty
    // selection can never be saved.
    Action<bool> updateConfirm = delegate(bool enabled) {
      confirm.Enabled = enabled; confirm.BackColor = enabled ? Blue : Color.FromArgb(210,226,237);
    };
    updateConfirm(checks.CheckedItems.Count > 0);
    // ItemCheck fires before CheckedItems changes, so the count is corrected by hand. With one
    // item checked and that item being unchecked, the count becomes 1 - 1 = 0 and the button is
    // disabled.
    checks.ItemCheck += delegate(object sender, ItemCheckEventArgs e) {
      int count = checks.CheckedItems.Count; if (e.CurrentValue == CheckState.Checked) count--; if (e.NewValue == CheckState.Checked) count++; updateConfirm(count > 0);
    };
    // WinForms docks controls from the back of the z-order forward. The title goes to the back so
    // it docks first at the top, and the fill body goes to the front so it takes only the space
    // left between the bars.
    frame.Controls.Add(actions); actions.BringToFront(); body.BringToFront(); title.SendToBack();
    // The frame height is 295 for the IE variant and 480 otherwise, capped by ShowQualemexDialog
    // to the window height.
    ShowQualemexDialog(frame, internetExplorer ? 295 : 480); checks.Focus();
  }
  /// <summary>
  /// Creates a drop-down list preselected from the stored value but wires no save handler. Callers
  /// add their own SelectedIndexChanged or read the text later.
  /// </summary>
  ComboBox EdgeChoice(Control parent, string label, string key, string[] options, int x, int y, int width) {
    ComboBox choice = new ComboBox { Bounds = new Rectangle(x,y,width,25), Name = "field-" + key, AccessibleName = label, DropDownStyle = ComboBoxStyle.DropDownList };
    // A stored value missing from options gives IndexOf -1, and Math.Max turns that into the first
    // option. options must therefore not be empty.
    choice.Items.AddRange(options); int selected = Array.IndexOf(options, Preference(key, options[0])); choice.SelectedIndex = Math.Max(0, selected); parent.Controls.Add(choice); return choice;
  }
  /// <summary>
  /// Lays out the sidebar page. Its Copilot row opens a one-switch detail page instead of a
  /// section.
  /// </summary>
  void RenderQualemexSidebar() {
    Heading("边栏可见性", 0); Panel visibility = Card(45,53); EdgeSwitch(visibility,"显示“边栏”按钮",9,"showSidebarButton","关","开","关");
    Panel always = Card(113,53); EdgeSwitch(always,"始终显示边栏",9,"alwaysShowSidebar","关","开","关");
    Heading("应用和通知设置", 203); Panel apps = Card(248,49); Row(apps,"Copilot",3,delegate { OpenQualemexPreference("Copilot","显示 Copilot","showCopilot","开"); });
  }
  /// <summary>
  /// Renders the startup page from the startup section's launch options and the stored page list.
  /// Every edit saves and then re-renders, so the list, its per-row menus and the card height are
  /// rebuilt each time.
  /// </summary>
  void RenderQualemexStartup() {
    QualemexSettingPage startup = qualemexPages.Single(tab => tab.title == "启动和主页"); string[] choices = startup.fields.Single(field => field.key == "launch").options;
    // startupPages falls back to the older launchUrl key. Empty entries are dropped, so an empty
    // string gives an empty list.
    List<string> pages = Preference("startupPages", Preference("launchUrl", "")).Split(new[]{'|'}, StringSplitOptions.RemoveEmptyEntries).ToList();
    // The card grows by 45 pixels per stored page. The bottom row is placed from launch.Height, so
    // it stays below the list.
    Heading("Microsoft Edge 启动时", 0); Panel launch = Card(46, 235 + pages.Count * 45);
    Panel options = new Panel { Name = "field-launch", Bounds = new Rectangle(15,8,launch.Width-31,111), AccessibleName = "Microsoft Edge 启动时" }; launch.Controls.Add(options);
    string selected = Preference("launch", choices[0]);
    for (int option = 0; option < choices.Length; option++) {
      // The third launch option shows a fixed caption, but Tag and the saved value keep the
      // option's own text.
      string name = choices[option]; RadioButton item = new RadioButton { Text = option == 2 ? "打开以下页面" : name, Tag = name, Checked = selected == name, Bounds = new Rectangle(0,option*36,options.Width,32) };
      // A save happens only on the button becoming checked, so switching options writes once and
      // not also for the button being cleared.
      item.CheckedChanged += delegate { if (item.Checked) SaveChanges(new Dictionary<string,string>{{ "launch", name }}); };
      options.Controls.Add(item);
    }
    LabelAt(launch, "页面", 36, 126, 100, 30, 13, true); ButtonAt(launch, "添加新页面", new Rectangle(launch.Width - 115, 125, 98, 32), delegate { EditStartupPage(pages, -1); }, Canvas, true);
    for (int n = 0; n < pages.Count; n++) {
      // index is copied per loop pass, so each menu's edit and delete act on their own row rather
      // than on the final value of n.
      int index = n; int top = 164 + n * 45;
      LabelAt(launch, pages[index], 36, top, launch.Width - 95, 38, 13);
      ContextMenuStrip menu = new ContextMenuStrip();
      menu.Items.Add("编辑", null, delegate { EditStartupPage(pages, index); });
      // Removing by the captured index is safe only because Render rebuilds every row, and so
      // every index, after each save.
      menu.Items.Add("删除", null, delegate { pages.RemoveAt(index); SaveStartupPages(pages); Render(); });
      Button more = null;
      // more is declared first so the click handler can refer to the button itself when placing
      // the menu below it.
      more = ButtonAt(launch, "…", new Rectangle(launch.Width-52,top+4,34,30), delegate { menu.Show(more, new Point(0,more.Height)); }, Canvas);
      more.AccessibleName = "启动页面操作"; more.ContextMenuStrip = menu;
      // The menu is not owned by any control, so it is disposed along with its button whenever the
      // sheet is cleared.
      more.Disposed += delegate { menu.Dispose(); };
    }
    // The replace row is placed relative to the card's bottom edge, which already includes the 45
    // pixels per listed page.
    int specificTop = launch.Height-53; LabelAt(launch, "将列表替换为当前已打开的标签页", 36, specificTop, launch.Width-250, 39, 13);
    // Replaces the whole list with the single settings start-page address. SaveStartupPages also
    // updates launchUrl.
    ButtonAt(launch, "使用所有已打开的标签页", new Rectangle(launch.Width-187, specificTop+3, 170, 32), delegate { SaveStartupPages(new[]{"edge://settings/startHomeNTP"}); Render(); }, Canvas, true);
    Heading("“开始”按钮", launch.Bottom+26); Panel home = Card(launch.Bottom+69,149); EdgeSwitch(home,"在工具栏上显示“首页”按钮",8,"home","关","开","关");
    // With no explicit homeTarget, the target defaults to "new" when no home URL was saved and to
    // "url" otherwise.
    string savedHome = Preference("homeUrl",""); RadioButton newTab = new RadioButton { Text="新标签页", Checked=Preference("homeTarget",savedHome==""?"new":"url")=="new", Bounds=new Rectangle(16,51,180,30) };
    // The custom button has no text, only an accessible name. Its caption is the address box
    // beside it.
    RadioButton custom = new RadioButton { AccessibleName="使用自定义首页", Checked=!newTab.Checked, Bounds=new Rectangle(16,99,23,32) };
    TextBox input = new TextBox { Name="field-homeUrl", AccessibleName="首页按钮打开的地址", Text=savedHome, MaxLength=512, Bounds=new Rectangle(42,103,home.Width-126,25) };
    Label status = LabelAt(home,"",42,126,home.Width-108,22,13); status.ForeColor = Color.Maroon;
    // An invalid address only shows an error message. A valid one saves the URL and sets
    // homeTarget to "url" in one call.
    Button save = ButtonAt(home, "保存", new Rectangle(home.Width-73,98,56,32), delegate {
      Uri ignored; if (!TryEdgeWebAddress(input.Text.Trim(), out ignored)) { status.Text = "请输入有效的网址。"; return; }
      SaveChanges(new Dictionary<string,string>{{"homeUrl",input.Text.Trim()},{"homeTarget","url"}}); status.Text = ""; }, Canvas, true);
    home.Controls.AddRange(new Control[]{newTab,custom,input});
    // The address box and the save button are usable only while the custom option is chosen, and
    // saving also needs non-blank text.
    Action update = delegate { input.Enabled = custom.Checked; save.Enabled = custom.Checked && input.Text.Trim().Length>0; };
    // Choosing the custom option stores homeTarget only if a home URL was already saved when the
    // page was rendered, so an empty custom target is never stored.
    custom.CheckedChanged += delegate { update(); if (custom.Checked && savedHome.Length > 0) Save("homeTarget","url"); };
    newTab.CheckedChanged += delegate { if (newTab.Checked) Save("homeTarget","new"); };
    input.TextChanged += delegate { status.Text=""; update(); }; update();
    Heading("新标签页", home.Bottom + 26); Panel newTabs = Card(home.Bottom + 69, 54); EdgeSwitch(newTabs,"预加载新标签页以获得更快的体验",10,"preloadNewTab","开","开","关");
  }
  /// <summary>
  /// Opens a one-field dialog that adds a page when index is -1 and otherwise replaces the entry at
  /// index. A non-null return keeps the dialog open with that message, and Render runs after a
  /// successful commit.
  /// </summary>
  void EditStartupPage(List<string> pages, int index) {
    OpenEdgeTextDialog(index < 0 ? "添加新页面" : "编辑启动页面", new[]{"输入 URL"}, new[]{index < 0 ? "" : pages[index]}, delegate(string[] input) {
      Uri uri; if (!TryEdgeWebAddress(input[0], out uri)) return "请输入有效的网址。";
      if (index < 0) pages.Add(input[0]); else pages[index] = input[0]; SaveStartupPages(pages); return null; }, Render);
  }
  /// <summary>
  /// Writes both keys together: the full '|'-joined list and launchUrl as its last entry, or empty
  /// for an empty list.
  /// </summary>
  void SaveStartupPages(IEnumerable<string> pages) { string[] list = pages.ToArray(); SaveChanges(new Dictionary<string,string>{{ "startupPages", string.Join("|", list) }, { "launchUrl", list.LastOrDefault() ?? "" }}); }
  void RenderQualemexDownloads() {
    Heading("下载", 0); Panel downloads = Card(45, 258); LabelAt(downloads,"位置",16,6,downloads.Width-105,30,14,true);
    // The label shows the stored folder, or C:\ when none is saved. OpenQualemexDownloadFolder
    // changes it.
    Label folder = LabelAt(downloads,Preference("downloadFolder","C:\\"),16,35,downloads.Width-105,29,13); folder.AccessibleName = "下载位置";
    ButtonAt(downloads,"更改",new Rectangle(downloads.Width-76,13,60,31), delegate { OpenQualemexDownloadFolder(); }, Canvas, true);
    EdgeSwitch(downloads,"每次下载都询问我该做些什么",73,"downloadAsk","开","开","关");
    EdgeSwitch(downloads,"在浏览器中打开 Office 文件",135,"downloadOffice","开","开","关");
    EdgeSwitch(downloads,DownloadMenuCaption,197,"downloadMenu","开","开","关");
  }
  /// <summary>
  /// Simulates a folder picker with two fixed drives, only the first of which lists folders. The
  /// chosen path is saved as drive plus folder name.
  /// </summary>
  void OpenQualemexDownloadFolder() {
    Panel popup = CreateQualemexDialog("位置"); Label path = LabelAt(popup,"C:\\",20,58,popup.Width-40,29); ListBox drives = new ListBox { AccessibleName = "驱动器", Bounds = new Rectangle(20,94,80,170) }; drives.Items.AddRange(new object[]{"C:","D:"});
    ListBox folders = new ListBox { AccessibleName = "文件夹", Bounds = new Rectangle(112,94,popup.Width-134,170) };
    // The drive path ends with a backslash, so choosing the C: drive and a folder named X saves
    // "C:\X". With no folder selected only the drive path is saved.
    Button select = ButtonAt(popup,"选择文件夹",new Rectangle(popup.Width-200,277,100,32), delegate { string selected = folders.SelectedItem as string ?? ""; Save("downloadFolder",path.Text + selected); CloseQualemexDialog(); Render(); }, Blue, false);
    select.ForeColor = Color.White; ButtonAt(popup,"取消",new Rectangle(popup.Width-90,277,70,32),CloseQualemexDialog,Canvas,true);
    // Changing the drive refills the folder list, so the folder must be selected after the drive,
    // as done below.
    drives.SelectedIndexChanged += delegate { path.Text = drives.Text + @"\"; folders.Items.Clear(); if (drives.SelectedIndex == 0) folders.Items.AddRange(new object[] {"考试素材","文档","测试"}); };
    // Setting the drive index fires the refill handler first. For a saved "C:\X", Substring(3)
    // yields "X", which is then selected if that folder exists.
    popup.Controls.AddRange(new Control[]{drives,folders}); string current = Preference("downloadFolder","C:\\"); drives.SelectedIndex = current.StartsWith("D:",StringComparison.OrdinalIgnoreCase) ? 1 : 0; if (current.Length > 3) folders.SelectedItem = current.Substring(3); ShowQualemexDialog(popup,326); folders.Focus();
  }
  void RenderQualemexAccessibility() {
    Heading("使 Microsoft Edge 更易于查看", 0);
    EdgeSwitch(Card(46,51),"在页面上的焦点区域周围显示高可见性大纲",7,"focusOutline","关","开","关");
    Panel zoom = Card(111,78); EdgeExtraChoice(zoom,"页面缩放","zoom",new[]{"100%","75%","80%","90%","125%"},6);
    // Passing Render as the back action makes the permission page return here and show "辅助功能" as
    // its parent.
    Row(zoom,"缩放级别",35,delegate { OpenQualemexPermission("缩放级别", Render); });
    Panel colors = Card(205,145); EdgeExtraChoice(colors,"页面颜色","pageColor",new[]{"关","黄昏","沙漠","夜空","白色","水生"},6); EdgeSwitch(colors,"仅在开启高对比度主题时应用页面颜色",50,"contrast","关","开","关");
    Row(colors,"指定站点",96,delegate { OpenEdgeSingleSiteList("指定站点","pageColorExcluded","辅助功能", Render); });
    Row(Card(366,49),"打开字幕的系统首选项",3,delegate { OpenQualemexPreview("字幕首选项","系统字幕设置由 Windows 管理。"); });
    EdgeSwitch(Card(430,51),"关闭自定义滚动条",7,"scrollbars","开","开","关");
    Heading("使 Microsoft Edge 更易于使用", 506); Panel use = Card(550,314);
    EdgeSwitch(use,"从 Microsoft 获取屏幕阅读器的图像说明",7,"imageDescriptions","关","开","关");
    EdgeSwitch(use,"在关闭具有多个选项卡的窗口之前询问",50,"closeAsk","开","开","关");
    EdgeSwitch(use,"选择文本时显示迷你菜单",93,"miniMenu","关","开","关");
    EdgeSwitch(use,DownloadMenuCaption,136,"downloadMenu","开","开","关");
    EdgeSwitch(use,"在支持的菜单中添加辅助功能操作",179,"accessibilityActions","关","开","关");
    EdgeSwitch(use,"在页面之间轻扫",222,"swipePages","关","开","关");
    Row(use,"了解 Microsoft Edge 中的辅助功能",268,delegate { OpenQualemexPreview("辅助功能","可在此练习页调整显示、阅读和键盘设置。"); });
    Heading("键盘", 891); Panel keys = Card(934,142); EdgeSwitch(keys,"使用文本光标导航页面",7,"caretNavigation","关","开","关");
    EdgeSwitch(keys,DeveloperToolsCaption,50,"f12","开","开","关"); Row(keys,"了解 Microsoft Edge 中的键盘快捷方式",94,delegate { OpenQualemexPreview("键盘快捷方式","F7 切换文本光标导航。F12 对应开发人员工具。"); });
  }
  /// <summary>
  /// Pairs a bold label with a right-aligned combo of the given width. Every selection change saves
  /// the combo text under key.
  /// </summary>
  ComboBox EdgeExtraChoice(Panel card, string label, string key, string[] options, int y, int width = 135) {
    LabelAt(card,label,16,y,card.Width-width-42,33,13,true);
    ComboBox choice = EdgeChoice(card,label,key,options,card.Width-width-16,y+4,width);
    choice.SelectedIndexChanged += delegate { Save(key,choice.Text); };
    return choice;
  }
  void RenderQualemexPerformance() {
    Heading("系统", 0); Panel system = Card(46,274); EdgeSwitch(system,"启动增强",7,"startupBoost","关","开","关");
    EdgeSwitch(system,"在 Microsoft Edge 关闭后继续运行后台扩展和应用",50,"backgroundApps","关","开","关");
    EdgeSwitch(system,"在可用时使用图形加速",93,"graphicsAcceleration","开","开","关"); EdgeSwitch(system,"增强 Microsoft Edge 中的视频",136,"enhanceVideo","关","开","关");
    EdgeExtraChoice(system,"视频增强的首选方法","videoMode",new[]{"生动模式","超级分辨率"},180); Row(system,"打开计算机的代理设置",228,delegate { OpenQualemexPreview("代理设置","可在模拟客户端的网络和 Internet 设置中练习代理配置。"); });
    Heading("优化性能", 348); Panel optimize = Card(393,270); EdgeSwitch(optimize,"效率模式",7,"efficiencyMode","关","开","关");
    EdgeSwitch(optimize,"使用效率模式改善电脑游戏体验",50,"gamingEfficiency","关","开","关"); CheckBox sleep = EdgeSwitch(optimize,"使用标签页休眠功能节约资源",93,"sleepTabs","开","开","关"); CheckBox fade = EdgeSwitch(optimize,"淡出睡眠标签页",136,"fadeSleepingTabs","关","开","关");
    // The fade switch and the timeout combo stay disabled while tab sleeping is off. update runs
    // once at build time so the initial state matches the stored value.
    ComboBox timeout = EdgeExtraChoice(optimize,"将非活动标签页置于睡眠状态","sleepTimeout",new[]{"1 小时不活动","5 分钟不活动","15 分钟不活动","30 分钟不活动","2 小时不活动","3 小时不活动","6 小时不活动","12 小时不活动"},181); Action update = delegate{fade.Enabled=timeout.Enabled=sleep.Checked;}; sleep.CheckedChanged += delegate { update(); }; update();
    Row(optimize,"从不让这些站点进入睡眠状态",225,delegate { OpenEdgeSingleSiteList("从不让这些站点进入睡眠状态","neverSleepSites","系统和性能", Render); });
    Heading("管理你的性能", 691); EdgeSwitch(Card(736,51),"性能检测器",7,"performanceDetector","开","开","关");
    Heading("开发人员工具", 817); EdgeSwitch(Card(862,51),DeveloperToolsCaption,7,"f12","开","开","关");
  }
  /// <summary>
  /// Renders a page for one '|'-joined site list stored under key. Each add or delete saves and
  /// then calls refresh, which rebuilds this page from the saved value.
  /// </summary>
  void OpenEdgeSingleSiteList(string title, string key, string parent, Action back) {
    OpenQualemexDetail(title, back, parent); Action refresh = null;
    // refresh is assigned after its declaration so the delegate can call back into this method
    // with the same arguments.
    refresh = delegate { OpenEdgeSingleSiteList(title, key, parent, back); }; string[] sites = EdgeEntries(key);
    Panel list = Card(88,62+sites.Length*38); LabelAt(list,sites.Length==0?"尚未添加站点":"已配置站点",16,7,list.Width-112,38,13);
    // A new site must be a valid web address and must not already be listed, compared
    // case-insensitively. It is appended to the list as typed.
    ButtonAt(list,"添加站点",new Rectangle(list.Width-92,10,76,31),delegate{ OpenEdgeTextDialog("添加站点",new[]{"站点"},new[]{""},delegate(string[] input){Uri ignored;if(!TryEdgeWebAddress(input[0],out ignored))return"请输入有效的站点地址。";if(sites.Contains(input[0],StringComparer.OrdinalIgnoreCase))return"此站点已存在。";Save(key,string.Join("|",sites.Concat(new[]{input[0]})));return null;},refresh);},Canvas,true);
    // Deletion removes every entry exactly equal to this site, using a case-sensitive comparison.
    for (int n=0;n<sites.Length;n++){string site=sites[n];int y=52+n*38;LabelAt(list,site,16,y,list.Width-106,31,13);ButtonAt(list,"删除",new Rectangle(list.Width-77,y,61,29),delegate{Save(key,string.Join("|",sites.Where(entry=>entry!=site)));refresh();},Canvas,true).AccessibleName="删除 "+site;}
    // The sheet is sized by hand because this page is built outside Render, which would otherwise
    // set the height.
    ResizeQualemexSheet(list.Bottom);
  }
  void RenderQualemexFamily() {
    Heading("家庭安全", 0); Panel intro = Card(46,104);
    LabelAt(intro,"了解家庭安全设置",16,10,intro.Width-32,33,16,true); LabelAt(intro,"在模拟环境中查看家庭浏览管理选项。",16,46,intro.Width-32,34,13);
    Panel features = Card(169,145); Row(features,"活动报告",6,delegate { OpenQualemexPreview("活动报告","此页面用于了解家庭成员的浏览活动报告。"); });
    Row(features,"内容筛选器",51,delegate { OpenQualemexPreview("内容筛选器","内容筛选可用于管理家庭成员可以访问的网站。"); });
    Row(features,"跨设备使用",96,delegate { OpenQualemexPreview("跨设备使用","此练习中的家庭设置仅在模拟环境内显示。"); });
  }
  void RenderQualemexDevices() {
    Heading("设置手机和其他设备", 0); Panel sync = Card(46,74);
    LabelAt(sync,"跨设备同步设置演示",16,6,sync.Width-32,31,14,true); LabelAt(sync,"Android、iOS、Windows 和 macOS",16,36,sync.Width-32,29,13);
    Panel panel = Card(138,196); Row(panel,"在计算机上自定义同步设置",9,delegate { OpenQualemexSync("手机和其他设备"); });
    LabelAt(panel,"将应用下载到手机",16,67,panel.Width-32,34,14,true); LabelAt(panel,"在手机上登录并打开同步",16,116,panel.Width-32,34,14,true);
    LabelAt(panel,"可同步收藏夹、密码、个人信息和打开的标签页。",16,150,panel.Width-32,31,13);
  }
  void OpenQualemexSync(string parent) {
    OpenQualemexDetail("自定义同步设置", delegate { Render(); }, parent); Panel items = Card(88,198);
    EdgeSwitch(items,"收藏夹",7,"syncFavorites","开","开","关"); EdgeSwitch(items,"密码",53,"syncPasswords","开","开","关");
    EdgeSwitch(items,"个人信息",99,"syncPersonalInfo","开","开","关"); EdgeSwitch(items,"打开的标签页",145,"syncOpenTabs","开","开","关"); ResizeQualemexSheet(items.Bottom);
  }
  void RenderQualemexReset() {
    Heading("重置设置", 0); Panel panel = Card(46,60); Button reset = ButtonAt(panel,"将设置还原为其默认值",new Rectangle(16,12,240,34),delegate {},Canvas,true);
    // The reset button is shown but disabled, and its action is empty.
    reset.Enabled = false;
  }
  void RenderQualemexAbout() {
    Heading("关于", 0); Panel about = Card(46,158); LabelAt(about,"Microsoft Edge 设置练习",16,6,about.Width-32,36,16,true);
    LabelAt(about,"模拟版本 133.0.3065.69（64 位）",16,43,about.Width-32,28); LabelAt(about,"更新状态演示：已是最新版本",16,72,about.Width-32,28);
    EdgeSwitch(about,"通过按流量计费的连接下载更新",104,"meteredUpdates","关","开","关"); Heading("预览体验", 230);
    Row(Card(275,60),"了解预览频道",10,delegate { OpenQualemexPreview("预览频道","Beta、Dev 和 Canary 是截图中列出的预览频道。"); });
  }
  /// <summary>
  /// Single requires exactly one section with this title. The two clear-data titles open a dialog
  /// over the current page; any other title becomes the open sub-section and the page is
  /// re-rendered.
  /// </summary>
  void OpenQualemexSection(string title) {
    QualemexSettingPage section = qualemexPages.Single(page => page.title == title);
    if (title == "清除浏览数据" || title == "清除 Internet Explorer 的浏览数据") OpenQualemexClearDialog(section);
    else { qualemexPage = section; Render(); }
  }
  /// <summary>
  /// Closes any open dialog, then draws either the page's top level or the open sub-section. Pages
  /// without a dedicated renderer get a generic list of the sections whose group equals the page
  /// caption.
  /// </summary>
  void RenderQualemexPage() {
    CloseQualemexDialog(); QualemexSettingPage[] items = qualemexPages.Where(p => p.group == Pages[page]).ToArray();
    if (qualemexPage == null) {
      // Pages 0 and 1 are chosen by index and the rest by Paths entry. Any path without a branch
      // here falls through to the generic list.
      if (page == 0) RenderQualemexProfile(); else if (page == 1) RenderQualemexPrivacy();
      else if (Paths[page] == "sidebar") RenderQualemexSidebar(); else if (Paths[page] == "startHomeNTP") RenderQualemexStartup();
      else if (Paths[page] == "shareCopyPaste") RenderQualemexSharing(); else if (Paths[page] == "defaultBrowser") RenderQualemexDefaultBrowser();
      else if (Paths[page] == "content") RenderQualemexSitePermissions(); else if (Paths[page] == "downloads") RenderQualemexDownloads();
      else if (Paths[page] == "accessibility") RenderQualemexAccessibility(); else if (Paths[page] == "system") RenderQualemexPerformance();
      else if (Paths[page] == "family") RenderQualemexFamily(); else if (Paths[page] == "devices") RenderQualemexDevices();
      else if (Paths[page] == "reset") RenderQualemexReset(); else if (Paths[page] == "help") RenderQualemexAbout();
      else {
        LabelAt(sheet, Pages[page], 0, 0, sheet.Width, 38, 20, true);
        // A page with no sections in its group shows only its caption.
        if (items.Length == 0) return;
        Panel list = Card(50, items.Length * 52 + 2);
        for (int n = 0; n < items.Length; n++) {
          // Opening a section only records it and re-renders, and the second pass of this method
          // takes the sub-section branch.
          QualemexSettingPage entry = items[n]; Button opener = ButtonAt(list, entry.title, new Rectangle(1,1+n*52,list.Width-2,51), delegate { qualemexPage = entry; Render(); }, Color.White);
          opener.Name = "qualemex-section"; opener.TextAlign = ContentAlignment.MiddleLeft; opener.Padding = new Padding(13,0,0,0);
          // Each row draws its own bottom divider and a chevron on the right, because flat buttons
          // draw neither.
          opener.Paint += delegate(object sender, PaintEventArgs e) { e.Graphics.DrawLine(Pens.Gainsboro, 0, opener.Height-1, opener.Width, opener.Height-1); TextRenderer.DrawText(e.Graphics, "›", Font, new Point(opener.Width-21,16), Color.DimGray); };
        }
      }
      return;
    }
    string title = qualemexPage.title;
    // The back button clears the sub-section and re-renders the page's top level.
    Button backButton = ButtonAt(sheet, "←  " + Pages[page], new Rectangle(0,0,Math.Min(225,sheet.Width),33), delegate { qualemexPage=null; Render(); }, Canvas);
    backButton.AccessibleName = "返回"; backButton.TextAlign = ContentAlignment.MiddleLeft; backButton.ForeColor = Blue;
    // The import section gets its own layout and address, and skips the generic field card.
    if (title == ImportTitle) { address.Text = "edge://settings/profiles/importBrowsingData"; RenderQualemexImport(); return; }
    LabelAt(sheet, title == "跟踪防护" ? "例外" : title, 0, 39, sheet.Width, 36, 20, true);
    Panel fieldsCard = new Panel { Width = sheet.Width, BackColor = Color.White, Location = new Point(0,86), BorderStyle=BorderStyle.FixedSingle };
    // Tracking protection opens as an "例外" page that holds only the section's "exception" field,
    // built as a temporary section object.
    QualemexSettingPage section = title == "跟踪防护" ? new QualemexSettingPage{title="例外", group=qualemexPage.group, fields=qualemexPage.fields.Where(field => field.key == "exception").ToArray()} : qualemexPage;
    // Field controls are built by QualemexSettings.ControlsFor, which is given Preference lookups
    // with a null fallback and SaveChanges as the writer.
    FlowLayoutPanel fields = QualemexSettings.ControlsFor(section, fieldsCard.Width - 2, key => Preference(key,null), SaveChanges, Render, null, false, false, true);
    // The white card follows the height of the field panel whenever that panel resizes, keeping 2
    // pixels for the border.
    fieldsCard.Controls.Add(fields); fieldsCard.Height = fields.PreferredSize.Height+2; fields.SizeChanged += delegate { fieldsCard.Height=fields.Height+2; }; sheet.Controls.Add(fieldsCard);
  }
  /// <summary>
  /// Shows the active profile, its settings rows, the wallet and the other profiles. "个人" is always
  /// the first entry of the list and is never stored in localProfiles.
  /// </summary>
  void RenderQualemexProfile() {
    // Without a stored list, one extra profile "用户配置1" exists unless extraProfile is set to
    // something other than "开".
    List<string> profiles = Preference("localProfiles", Preference("extraProfile","开") == "开" ? "用户配置1" : "").Split(new[]{'|'}, StringSplitOptions.RemoveEmptyEntries).ToList();
    // An active profile that is no longer listed falls back to "个人".
    profiles.Insert(0,"个人"); string active=Preference("activeProfile","个人"); if (!profiles.Contains(active)) active="个人";
    // Sign-in state exists only for the "个人" profile. Others always show as local profiles.
    bool personal=active=="个人", signedIn=personal&&Preference("profileSignedIn","开")=="开";
    // The new profile takes the lowest unused number. With 用户配置1 and 用户配置3 listed, 用户配置2 is added.
    // The saved list skips the leading "个人".
    Heading("你的用户配置",0); Button add=ButtonAt(sheet,"＋ 添加用户配置",new Rectangle(sheet.Width-143,1,142,33),delegate{int number=1;while(profiles.Contains("用户配置"+number))number++;profiles.Add("用户配置"+number);Save("localProfiles",string.Join("|",profiles.Skip(1)));Render();},Canvas,true);add.BringToFront();
    // Display names are stored per profile under "displayName:" plus the profile name, falling
    // back to the name itself.
    Panel card=Card(45,142); Glyph(card,"\uE77B",18,14,55,59,34).ForeColor=Color.Gray; string nameKey="displayName:"+active; int width=Math.Max(55,card.Width-249);
    LabelAt(card,Preference(nameKey,active),88,16,width,27,16,true); LabelAt(card,signedIn?"本地演示账户":"本地配置文件",88,43,width,24);
    if(signedIn)LabelAt(card,"● 同步已启用",88,66,150,22).ForeColor=Color.ForestGreen;
    // The edit button sits further left for "个人" to leave room for the sign-in button.
    Symbol(card,"编辑用户配置","\uE70F",card.Width-(personal?153:49),31,33,33,Canvas,delegate{EditLocalProfileName(nameKey,active);});
    if(personal)ButtonAt(card,signedIn?"退出登录":"恢复练习账户",new Rectangle(card.Width-114,31,101,33),delegate{Save("profileSignedIn",signedIn?"关":"开");Render();},Color.White,true);
    Row(card,"管理账户",99,delegate{OpenQualemexPreview("管理账户","当前配置用于本地练习。");});
    Panel settings=Card(203,284);LabelAt(settings,"个人资料设置",19,6,settings.Width-29,27,14,true);LabelAt(settings,"管理同步、浏览器数据和配置偏好",19,32,settings.Width-29,27,13);
    // Row returns nothing, so the button it just added is found as the last Button in the card and
    // named as a section link.
    Row(settings,"同步",65,delegate{OpenQualemexSync("个人资料");});Row(settings,"Microsoft Rewards",108,delegate{OpenQualemexPreview("Microsoft Rewards","此处显示练习账户的奖励入口。");});Row(settings,ImportTitle,151,delegate{OpenQualemexSection(ImportTitle);});settings.Controls.OfType<Button>().Last().Name="qualemex-section";Row(settings,"用户配置偏好设置",194,delegate{OpenQualemexPreference("用户配置偏好设置","自动切换用户配置","autoProfile","开");});
    Row(settings,"与其他 Windows 功能共享浏览数据",237,delegate{OpenQualemexSection("与 Windows 共享浏览数据");});var shareButton=settings.Controls.OfType<Button>().Last();shareButton.Name="qualemex-section";shareButton.Tag="与 Windows 共享浏览数据";shareButton.AccessibleName="与其他 Windows 功能共享浏览数据";
    Panel wallet=Card(504,189);LabelAt(wallet,"Microsoft 电子钱包",19,5,wallet.Width-162,40,14,true);ButtonAt(wallet,"打开电子钱包",new Rectangle(wallet.Width-125,13,111,31),delegate{OpenQualemexPreview("Microsoft 电子钱包","练习配置的电子钱包为空。");},Color.White,true);
    foreach(string entry in new[]{"付款信息","密码","个人信息"})Row(wallet,entry,58+Array.IndexOf(new[]{"付款信息","密码","个人信息"},entry)*43,delegate{OpenQualemexPreview(entry,"此练习配置暂无"+entry+"。");});
    // The active profile is excluded from the others list. It therefore can never be deleted from
    // this list.
    string[] others=profiles.Where(profile=>profile!=active).ToArray();if(others.Length==0)return;Heading("其他用户配置",717);
    // Deleting asks for confirmation, saves the list without the profile, and resets its display
    // name key to the plain name in the same write.
    for(int n=0;n<others.Length;n++){string profile=others[n];Panel item=Card(760+n*84,75);LabelAt(item,Preference("displayName:"+profile,profile),19,10,Math.Max(85,item.Width-181),47,16,true);ButtonAt(item,"切换",new Rectangle(item.Width-157,19,73,32),delegate{Save("activeProfile",profile);Render();},Color.White,true);if(profile!="个人")ButtonAt(item,"删除",new Rectangle(item.Width-75,19,60,32),delegate{if(MessageBox.Show(this,"删除此本地练习用户配置？","其他用户配置",MessageBoxButtons.OKCancel)!=DialogResult.OK)return;profiles.Remove(profile);SaveChanges(new Dictionary<string,string>{{"localProfiles",string.Join("|",profiles.Skip(1))},{"displayName:"+profile,profile}});Render();},Color.White,true);}
  }
  /// <summary>
  /// Shows a small modal form. A blank name keeps the form open, a saved name closes it with OK,
  /// and only OK triggers a re-render.
  /// </summary>
  void EditLocalProfileName(string key, string profile) {
    using(Form dialog=new Form{Text="编辑用户配置",StartPosition=FormStartPosition.CenterParent,Font=Font,ClientSize=new Size(320,123),FormBorderStyle=FormBorderStyle.FixedDialog,MaximizeBox=false,MinimizeBox=false,ShowInTaskbar=false}){LabelAt(dialog,"用户配置名称",14,7,200,25);TextBox input=new TextBox{AccessibleName="用户配置名称",Text=Preference(key,profile),MaxLength=32,Bounds=new Rectangle(14,40,292,25)};dialog.Controls.Add(input);dialog.AcceptButton=ButtonAt(dialog,"保存",new Rectangle(149,79,74,30),delegate{string value=input.Text.Trim();if(value.Length==0)input.Focus();else{Save(key,value);dialog.DialogResult=DialogResult.OK;}},Color.White,true);dialog.CancelButton=ButtonAt(dialog,"取消",new Rectangle(232,79,74,30),dialog.Close,Color.White,true);if(dialog.ShowDialog(this)==DialogResult.OK)Render();}
  }
  /// <summary>
  /// Shows a read-only detail page containing one text card.
  /// </summary>
  void OpenQualemexPreview(string title, string description) {
    OpenQualemexDetail(title, null, null); Panel body=Card(88,70); LabelAt(body,description,15,10,body.Width-30,48); ResizeQualemexSheet(body.Bottom);
  }
  /// <summary>
  /// Shows a detail page with one switch whose value is stored under key, starting from initial
  /// when nothing is saved.
  /// </summary>
  void OpenQualemexPreference(string title, string label, string key, string initial) {
    OpenQualemexDetail(title, null, null); Panel body=Card(88,52); EdgeSwitch(body,label,6,key,initial,"开","关"); ResizeQualemexSheet(body.Bottom);
  }
  /// <summary>
  /// Resets the scroll position and replaces the sheet contents with a back button and a heading.
  /// With no back action the button re-renders the current page, and the button is wider when a
  /// parent caption is shown.
  /// </summary>
  void OpenQualemexDetail(string title, Action back=null, string parent=null) {
    scroll.AutoScrollPosition=Point.Empty; ClearControls(sheet);
    Button backButton = ButtonAt(sheet,"‹  "+(parent??"返回"),new Rectangle(0,0,parent==null?85:159,33),back??new Action(Render),Canvas);
    backButton.AccessibleName="返回"; backButton.TextAlign=ContentAlignment.MiddleLeft; backButton.ForeColor=Blue;
    Heading(title,40);
  }
  /// <summary>
  /// The scroll extent adds another 32 pixels below the sheet, matching what Render does.
  /// </summary>
  void ResizeQualemexSheet(int bottom) { sheet.Height=bottom+32; scroll.AutoScrollMinSize=new Size(0,sheet.Height+32); }
  void RenderQualemexImport() {
    Heading("将所有凭据保存在 Microsoft Edge", 58); LabelAt(sheet,"从其他浏览器和密码管理器导入浏览器数据",0,92,sheet.Width,27,13,false);
    Panel current=Card(147,132);string[] labels={"从 Google Chrome 导入数据","从 IE11 导入数据"};string[] sources={"Google Chrome","Internet Explorer 11"};
    // browser is copied per pass so each import button opens the dialog for its own source.
    for(int n=0;n<2;n++){LabelAt(current,labels[n],18,12+n*62,current.Width-115,34,14,true);string browser=sources[n];ButtonAt(current,"导入",new Rectangle(current.Width-70,14+n*62,53,29),delegate{OpenQualemexImport(browser);},Color.White,true);}
    Heading("从其他浏览器导入",310);Panel importer=Card(356,76);LabelAt(importer,"立即导入浏览器数据",17,8,Math.Max(95,importer.Width-212),45,13,true);ButtonAt(importer,ImportPicker,new Rectangle(importer.Width-173,15,157,34),delegate{OpenQualemexImport(null);},Color.White,true);
  }
  /// <summary>
  /// Opens the import dialog for the open import section. A non-null source fixes importSrc:
  /// lookups return it, and saves add it when the update lacks that key.
  /// </summary>
  void OpenQualemexImport(string source) {
    Panel frame = CreateQualemexDialog(ImportTitle); Panel body=new Panel{Dock=DockStyle.Fill,AutoScroll=true,BackColor=Color.White}; frame.Controls.Add(body); body.BringToFront();
    FlowLayoutPanel fields=QualemexSettings.ControlsFor(qualemexPage,frame.Width-8,key=>key=="importSrc"?(source??Preference(key,"Google Chrome")):Preference(key,null),delegate(IDictionary<string,string> updates){if(source!=null&&!updates.ContainsKey("importSrc"))updates["importSrc"]=source;SaveChanges(updates);},CloseQualemexDialog,null,false,false,true);
    // The dialog is at least 420 pixels tall, or the field panel's preferred height plus 61 for
    // the title bar, before the window cap applies.
    fields.AutoScroll=false; body.Controls.Add(fields); ShowQualemexDialog(frame,Math.Max(420,fields.PreferredSize.Height+61));
  }
  /// <summary>
  /// Closes any open dialog first, so at most one in-window dialog exists. The frame's first
  /// control is its title bar, which callers such as OpenQualemexClearDialog read as Controls[0].
  /// </summary>
  Panel CreateQualemexDialog(string caption) {
    CloseQualemexDialog(); Panel frame=new Panel{Width=Math.Min(410,ClientSize.Width-30),BackColor=Color.White,BorderStyle=BorderStyle.FixedSingle}; Panel title=new Panel{Dock=DockStyle.Top,Height=55,BackColor=Color.White}; frame.Controls.Add(title);
    LabelAt(title,caption,19,9,frame.Width-60,36,19,true); Symbol(title,"关闭","\uE711",frame.Width-34,5,27,30,Color.White,CloseQualemexDialog); return frame;
  }
  /// <summary>
  /// Sizes the frame to at most the client height minus 65, centres it with a top of at least 28,
  /// and disables the scroll area and the sidebar so only the dialog takes input.
  /// </summary>
  void ShowQualemexDialog(Panel frame, int height) {
    qualemexDialog=frame; frame.Height=Math.Min(ClientSize.Height-65,height); frame.Location=new Point((ClientSize.Width-frame.Width)/2,Math.Max(28,(ClientSize.Height-frame.Height)/2)); scroll.Enabled=false; sidebar.Enabled=false; Controls.Add(frame); frame.BringToFront();
  }
  /// <summary>
  /// Does nothing when no dialog is open, so every close path can call it freely.
  /// </summary>
  void CloseQualemexDialog() { if (qualemexDialog==null)return; qualemexDialog.Dispose(); qualemexDialog=null; scroll.Enabled=true; sidebar.Enabled=true; }
  void RenderQualemexSharing() {
    Heading("共享、复制和粘贴", 0); LabelAt(sheet,"选择网址的默认粘贴格式。粘贴目标可能只支持其中一种格式。",0,38,sheet.Width,32);
    // The two tiles share the width with a 12-pixel gap. A 400-pixel panel gives (400-12)/2 = 194
    // pixels each.
    Panel copy=Card(82,248);LabelAt(copy,"URL 复制和粘贴的默认格式",16,6,copy.Width-32,38,14,true);Panel cards=new Panel{Bounds=new Rectangle(16,51,copy.Width-32,131)};copy.Controls.Add(cards);string selected=Preference("copyFormat","链接");int wide=(cards.Width-12)/2;
    // Button-style radio tiles mark the choice with a 2-pixel blue border and use a 1-pixel line
    // colour otherwise.
    for(int n=0;n<2;n++){string format=n==0?"链接":"纯文本";RadioButton tile=new RadioButton{AccessibleName=format,Text=(n==0?"链接\n\n带网页标题的可点击链接\nCtrl+V":"纯文本\n\n只粘贴网址\nCtrl+Shift+V"),Bounds=new Rectangle(n*(wide+12),0,wide,cards.Height),Appearance=Appearance.Button,FlatStyle=FlatStyle.Flat,TextAlign=ContentAlignment.MiddleCenter,BackColor=Canvas,Checked=selected==format};tile.FlatAppearance.BorderColor=tile.Checked?Blue:Line;tile.FlatAppearance.BorderSize=tile.Checked?2:1;
      // Both tiles update their borders on every change, but only the newly checked tile saves.
      tile.CheckedChanged+=delegate{tile.FlatAppearance.BorderColor=tile.Checked?Blue:Line;tile.FlatAppearance.BorderSize=tile.Checked?2:1;if(tile.Checked)Save("copyFormat",format);};cards.Controls.Add(tile);}
    EdgeSwitch(copy,"在网页中复制链接时使用上面选择的格式",196,"copyFormatOnWeb","关","开","关");
  }
  void RenderQualemexDefaultBrowser() {
    Heading("默认浏览器", 0); Panel defaults=Card(46,52); LabelAt(defaults,"将 Microsoft Edge 设为默认浏览器",16,7,defaults.Width-157,38,13,true);
    // Once the stored value is "已执行" the button shows the done caption and stays disabled.
    bool done=Preference("default","")=="已执行"; Button button=ButtonAt(defaults,done?"已设为默认值 ✓":"设为默认值",new Rectangle(defaults.Width-130,9,113,32),delegate{Save("default","已执行");Render();},Canvas,true);button.Name="field-default";button.AccessibleName="设为默认浏览器";button.Enabled=!done;
    // iePages falls back to the single older iePage value, and empty entries are dropped.
    string[] pages=Preference("iePages",Preference("iePage","")).Split(new[]{'|'},StringSplitOptions.RemoveEmptyEntries);Heading("Internet Explorer 兼容性",136);
    // The card grows 38 pixels per listed page so the rows and the final Internet options link
    // fit.
    Panel ieMode=Card(180,208+pages.Length*38);
    QualemexSettingField ieModeField=qualemexPages.Single(section=>section.title=="默认浏览器和 IE 兼容性").fields.Single(field=>field.key=="ieMode");
    LabelAt(ieMode,"允许在 Internet Explorer 模式下重新加载网站（IE 模式）",16,6,ieMode.Width-145,37,13,true);ComboBox modes=EdgeChoice(ieMode,ieModeField.label,ieModeField.key,new[]{"允许","默认值","不允许"},ieMode.Width-121,12,105);
    modes.SelectedIndexChanged+=delegate{Save("ieMode",modes.Text);};
    LabelAt(ieMode,"需要兼容旧网站时，可在练习中选择使用 IE 模式重新加载。",16,42,ieMode.Width-32,25,13,false).ForeColor=Color.DimGray;
    LabelAt(ieMode,"Internet Explorer 模式页面",16,76,ieMode.Width-100,26,13,true);LabelAt(ieMode,pages.Length==0?"尚未添加任何页面。":"已添加 "+pages.Length+" 个 IE 模式练习页面。",16,104,ieMode.Width-100,24,13,false).ForeColor=Color.DimGray;
    // A new IE page must be a valid address and must not be listed already, compared
    // case-insensitively. SaveIePages appends it and the page re-renders afterwards.
    ButtonAt(ieMode,"添加",new Rectangle(ieMode.Width-79,80,63,32),delegate{OpenEdgeTextDialog("添加页面",new[]{"输入 URL"},new[]{""},delegate(string[] input){Uri ignored;if(!TryEdgeWebAddress(input[0],out ignored))return"请输入有效的网址。";if(pages.Contains(input[0],StringComparer.OrdinalIgnoreCase))return"此页面已存在。";SaveIePages(pages.Concat(new[]{input[0]}));return null;},delegate{Render();});},Canvas,true).AccessibleName="添加 IE 模式页面";
    if(pages.Length>0)LabelAt(ieMode,"页面",16,130,90,25,13,false).ForeColor=Color.DimGray;
    // Deleting removes entries exactly equal to this one and re-renders.
    for(int n=0;n<pages.Length;n++){string entry=pages[n];int y=155+n*38;LabelAt(ieMode,entry,16,y,ieMode.Width-97,34,13);ButtonAt(ieMode,"删除",new Rectangle(ieMode.Width-76,y+2,60,28),delegate{SaveIePages(pages.Where(url=>url!=entry));Render();},Canvas,true).AccessibleName="删除 "+entry;}
    // The options link sits at 153 when the list is empty and at 164 plus 38 per page otherwise,
    // below the "页面" caption.
    Row(ieMode,"Internet 选项",(pages.Length==0?153:164)+pages.Length*38,delegate{OpenQualemexPreview("Internet 选项","这里显示练习环境的 Internet Explorer 兼容设置。");});
  }
  /// <summary>
  /// Keeps iePage equal to the last entry of iePages, or empty, so both keys always agree.
  /// </summary>
  void SaveIePages(IEnumerable<string> pages) { string[] list=pages.ToArray();SaveChanges(new Dictionary<string,string>{{"iePages",string.Join("|",list)},{"iePage",list.LastOrDefault()??""}}); }
  void OpenQualemexAddressOptions() {
    OpenQualemexDetail("地址栏和搜索",null,"隐私、搜索和服务");Panel searchIntro=Card(88,66);LabelAt(searchIntro,"必应搜索",16,6,searchIntro.Width-32,27,15,true);LabelAt(searchIntro,"InPrivate 搜索 · Microsoft Rewards · 企业级搜索",16,33,searchIntro.Width-32,28,13);
    Panel engines=Card(168,141);LabelAt(engines,"地址栏中使用的搜索引擎",17,5,engines.Width-198,37,13,true);
    // The engine list is the defaults followed by the practice engines' titles, with
    // case-insensitive duplicates removed so "百度" appears only once.
    ComboBox engine=EdgeChoice(engines,"地址栏中使用的搜索引擎","searchEngine",SearchDefaults.Concat(LocalEngines().Select(item=>item.title)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),engines.Width-174,10,158);engine.SelectedIndexChanged+=delegate{Save("searchEngine",engine.Text);};Row(engines,"管理搜索引擎",49,OpenQualemexSearchEngines);
    Row(engines,"搜索建议和筛选器",95,OpenQualemexSuggestions);
    ResizeQualemexSheet(engines.Bottom);
  }
  void OpenQualemexSuggestions() {
    OpenQualemexDetail("搜索建议和筛选器",OpenQualemexAddressOptions,"地址栏和搜索");Panel toggles=Card(88,164);EdgeSwitch(toggles,"使用键入的字符显示搜索和站点建议",7,"addressSuggestions","开","开","关");
    LabelAt(toggles,"关闭后，练习仅保留来自本地收藏夹和历史记录的建议。",16,37,toggles.Width-32,29,13).ForeColor=Color.DimGray;EdgeSwitch(toggles,"使用键入的字符显示本地历史记录、收藏夹和其他数据的建议",72,"localSuggestions","开","开","关");
    LabelAt(toggles,"自定义建议",16,122,toggles.Width-167,31,13,true);ComboBox balance=EdgeChoice(toggles,"自定义建议","searchBalance",new[]{"均衡（推荐）","更多本地建议","更多搜索建议"},toggles.Width-147,124,131);
    balance.SelectedIndexChanged+=delegate{Save("searchBalance",balance.Text);};Panel filters=Card(268,56);EdgeSwitch(filters,"搜索建议和筛选器",10,"searchFilters","开","开","关");
    ResizeQualemexSheet(filters.Bottom);
  }
  /// <summary>
  /// Returns the stored engine list, or two built-in engines that are not saved until an engine is
  /// added.
  /// </summary>
  List<PracticeSearchEngine> LocalEngines(){string raw=Preference("practiceSearchEngines","");if(raw.Length>0)return json.Deserialize<List<PracticeSearchEngine>>(raw);return new List<PracticeSearchEngine>{new PracticeSearchEngine{title="搜狗",shortcut="sogou.com",url="https://www.sogou.com/"},new PracticeSearchEngine{title="百度",shortcut="baidu.com",url="https://www.baidu.com/"}};}
  void OpenQualemexSearchEngines() {
    OpenQualemexDetail("管理搜索引擎",OpenQualemexAddressOptions,"地址栏和搜索");List<PracticeSearchEngine> items=LocalEngines();Panel panel=Card(88,278);LabelAt(panel,"地址栏搜索引擎",16,7,panel.Width-254,32,14,true);TextBox find=new TextBox{AccessibleName="搜索搜索引擎",Bounds=new Rectangle(panel.Width-231,12,142,24)};panel.Controls.Add(find);ListView list=new ListView{AccessibleName="搜索引擎列表",View=View.Details,HeaderStyle=ColumnHeaderStyle.Nonclickable,FullRowSelect=true,Bounds=new Rectangle(16,49,panel.Width-32,212),BorderStyle=BorderStyle.None};
    // refresh shows every engine whose title, shortcut or URL contains the trimmed filter text,
    // ignoring case. An empty filter matches all engines.
    int width=(list.Width-20)/3;list.Columns.Add("搜索引擎",width);list.Columns.Add("快捷方式",width);list.Columns.Add("URL",list.Width-width*2-20);panel.Controls.Add(list);Action refresh=delegate{list.Items.Clear();foreach(PracticeSearchEngine engine in items.Where(engine=>new[]{engine.title,engine.shortcut,engine.url}.Any(value=>value.IndexOf(find.Text.Trim(),StringComparison.OrdinalIgnoreCase)>=0)))list.Items.Add(new ListViewItem(new[]{engine.title,engine.shortcut,engine.url}));};find.TextChanged+=delegate{refresh();};
    // All three fields are required. The URL is checked with "%s" replaced by "query" so template
    // URLs validate, and shortcuts must be unique regardless of case. On success the whole list is
    // saved as JSON.
    ButtonAt(panel,"添加",new Rectangle(panel.Width-78,8,62,32),delegate{OpenEdgeTextDialog("添加搜索引擎",new[]{"搜索引擎","快捷方式","URL"},new[]{"","","",},delegate(string[] input){Uri url;if(input.Any(string.IsNullOrWhiteSpace)||!TryEdgeWebAddress(input[2].Replace("%s","query"),out url))return"请填写名称、快捷方式和有效的网址。";if(items.Any(engine=>engine.shortcut.Equals(input[1],StringComparison.OrdinalIgnoreCase)))return"此快捷方式已存在。";items.Add(new PracticeSearchEngine{title=input[0],shortcut=input[1],url=input[2]});Save("practiceSearchEngines",json.Serialize(items));refresh();return null;});},Canvas,true);refresh();ResizeQualemexSheet(panel.Bottom);
  }
  /// <summary>
  /// Shows two site lists that EnhancedSiteCard keeps exclusive. Every change reopens this page so
  /// both cards reflect the saved state.
  /// </summary>
  void OpenQualemexEnhancedSecurity() {
    OpenQualemexDetail("增强的安全性",null,"隐私、搜索和服务");Panel never=EnhancedSiteCard(88,"从不对这些网站使用增强的安全性","securityNever","securityAlways");Panel always=EnhancedSiteCard(never.Bottom+19,"始终对这些网站使用增强的安全性","securityAlways","securityNever");ResizeQualemexSheet(always.Bottom);
  }
  Panel EnhancedSiteCard(int y,string title,string key,string opposite){string[] sites=EdgeEntries(key);Panel panel=Card(y,74+sites.Length*34);LabelAt(panel,title,16,8,panel.Width-199,34,13,true);ButtonAt(panel,"添加站点",new Rectangle(panel.Width-171,9,74,32),delegate{OpenEdgeTextDialog("添加站点",new[]{"站点"},new[]{""},delegate(string[] input){Uri url;if(!TryEdgeWebAddress(input[0],out url))return"请输入有效的站点地址。";string selected=url.Authority.ToLowerInvariant();if(sites.Contains(selected,StringComparer.OrdinalIgnoreCase))return"此站点已在名单中。";SaveChanges(new Dictionary<string,string>{{key,string.Join("|",sites.Concat(new[]{selected}))},{opposite,string.Join("|",EdgeEntries(opposite).Where(entry=>!entry.Equals(selected,StringComparison.OrdinalIgnoreCase)))}});return null;},OpenQualemexEnhancedSecurity);},Canvas,true);Button clear=ButtonAt(panel,"全部删除",new Rectangle(panel.Width-90,9,74,32),delegate{Save(key,"");OpenQualemexEnhancedSecurity();},Canvas,true);clear.Enabled=sites.Length>0;for(int n=0;n<sites.Length;n++){string site=sites[n];LabelAt(panel,site,16,51+n*34,panel.Width-110,30,13);ButtonAt(panel,"删除",new Rectangle(panel.Width-76,52+n*34,60,28),delegate{Save(key,string.Join("|",sites.Where(entry=>entry!=site)));OpenQualemexEnhancedSecurity();},Canvas,true).AccessibleName="删除 "+site;}return panel;}
  /// <summary>
  /// Reads a '|'-joined list, dropping empty entries, so a missing or empty preference gives an
  /// empty array.
  /// </summary>
  string[] EdgeEntries(string key){return Preference(key,"").Split(new[]{'|'},StringSplitOptions.RemoveEmptyEntries);}
  static bool TryEdgeWebAddress(string input, out Uri url) {
    url = null; string value = input.Contains("://") ? input : "https://" + input;
    // '|' is rejected because every site and page list in this window is stored joined by that
    // character.
    return input.Length > 0 && !input.Any(char.IsWhiteSpace) && !input.Contains("|") && Uri.TryCreate(value,UriKind.Absolute,out url) && (url.Scheme=="http"||url.Scheme=="https") && url.Host.Length>0 && url.UserInfo.Length==0;
  }
  /// <summary>
  /// Builds one labelled text box per label. commit receives the trimmed texts and returns an error
  /// message or null; on null the dialog closes and then after runs.
  /// </summary>
  void OpenEdgeTextDialog(string title, string[] labels, string[] initial, Func<string[],string> commit, Action after = null) {
    Panel frame=CreateQualemexDialog(title); TextBox[] inputs=new TextBox[labels.Length];
    // Each field takes 57 pixels, label first and text box 22 pixels lower. initial must hold at
    // least as many entries as labels.
    for(int n=0;n<inputs.Length;n++){int y=59+n*57;LabelAt(frame,labels[n],20,y,frame.Width-42,22);inputs[n]=new TextBox{AccessibleName=labels[n],Text=initial[n],Bounds=new Rectangle(20,y+22,frame.Width-42,24),MaxLength=512};frame.Controls.Add(inputs[n]);}
    // With one field, statusTop is 58 + 57 = 115 and the dialog height passed on is 115 + 77 =
    // 192.
    int statusTop=58+inputs.Length*57;Label status=LabelAt(frame,"",20,statusTop-4,frame.Width-42,24,13);status.ForeColor=Color.Maroon;int half=(frame.Width-52)/2;
    // The commit button reads "保存" for titles starting with "编辑" and "添加" otherwise.
    Button add=ButtonAt(frame,title.StartsWith("编辑",StringComparison.Ordinal)?"保存":"添加",new Rectangle(20,statusTop+26,half,34),delegate{string error=commit(inputs.Select(input => input.Text.Trim()).ToArray());if(error!=null)status.Text=error;else{CloseQualemexDialog();if(after!=null)after();}},Blue);add.ForeColor=Color.White;
    ButtonAt(frame,"取消",new Rectangle(half+31,statusTop+26,half,34),CloseQualemexDialog,Canvas,true);ShowQualemexDialog(frame,statusTop+77);inputs[0].Focus();
  }
  /// <summary>
  /// Builds the qualemex privacy page as a stack of cards. PrivacyCard advances the shared y past
  /// each heading, summary and card, so cards cannot overlap.
  /// </summary>
  void RenderQualemexPrivacy() {
    Heading("Demo 你好，我们尊重你的隐私。",0); LabelAt(sheet,"在这里管理当前练习配置的跟踪防护、浏览数据和安全选项。",0,38,sheet.Width,34);
    // Starting at y = 91, the heading sits at 91, the summary at 132 and the card at 170, which
    // leaves y at 170 + 304 + 30 = 504 for the next card.
    int y=91;Panel tracking=PrivacyCard(ref y,"防止跟踪","选择在浏览网站时要使用的跟踪防护级别。",304);CheckBox protection=EdgeSwitch(tracking,"跟踪防护",5,"trackingEnabled","开","开","关");Panel levels=new Panel{Bounds=new Rectangle(15,50,tracking.Width-30,116),Name="field-tracking",AccessibleName="跟踪防护级别"};tracking.Controls.Add(levels);
    string[] names={"基本","平衡","严格"},descriptions={"允许大多数跟踪器，阻止已知的有害跟踪器。","阻止来自尚未访问站点的跟踪器。","阻止大多数跟踪器，部分站点功能可能受影响。"};int cardWidth=(levels.Width-16)/3;string preference=Preference("tracking","平衡");
    // Click saves even when CheckedChanged does not fire, which covers the case where the level
    // shown only came from a fallback and was never stored. Clicking that level writes it.
    for(int n=0;n<names.Length;n++){string name=names[n];RadioButton card=new RadioButton{Text=name+"\n"+descriptions[n],Tag=name,AccessibleName=name,Appearance=Appearance.Button,Bounds=new Rectangle(n*(cardWidth+8),0,cardWidth,levels.Height),Padding=new Padding(5),BackColor=Canvas,FlatStyle=FlatStyle.Flat,Checked=preference==name};card.FlatAppearance.BorderColor=card.Checked?Blue:Line;card.FlatAppearance.BorderSize=card.Checked?2:1;card.CheckedChanged+=delegate{card.FlatAppearance.BorderColor=card.Checked?Blue:Line;card.FlatAppearance.BorderSize=card.Checked?2:1;if(card.Checked)Save("tracking",name);};card.Click+=delegate{string current;if(card.Checked&&(!settings.TryGetValue("tracking",out current)||current!=name))Save("tracking",name);};levels.Controls.Add(card);}
    // The level tiles and the InPrivate switch are enabled only while tracking protection is on.
    Row(tracking,"已阻止的跟踪器",174,delegate{OpenQualemexPreview("已阻止的跟踪器","此练习配置没有跟踪记录。");});Row(tracking,"例外",216,delegate{OpenQualemexSection("跟踪防护");});CheckBox privateMode=EdgeSwitch(tracking,"浏览 InPrivate 时始终使用“严格”跟踪防护",263,"privateTracking","关","开","关");Action updateTracking=delegate{levels.Enabled=privateMode.Enabled=protection.Checked;};protection.CheckedChanged+=delegate{updateTracking();};updateTracking();
    Panel clear=PrivacyCard(ref y,"删除浏览数据","你可以为当前练习配置选择要清除的数据。",91);ClearPrivacyRow(clear,"清除浏览数据");Row(clear,"选择每次关闭浏览器时要清除的内容",46,delegate { OpenQualemexCloseOptions(); });
    Panel internetExplorerClear=PrivacyCard(ref y,"清除 Internet Explorer 的浏览数据","选择 Internet Explorer 和 IE 模式的浏览数据。",100);ClearPrivacyRow(internetExplorerClear,"清除 Internet Explorer 的浏览数据");EdgeSwitch(internetExplorerClear,"每次退出时清除 Internet Explorer 和 IE 模式的所选数据",53,"ieClearOnExit","关","开","关");
    Panel privacy=PrivacyCard(ref y,"隐私",null,90);EdgeSwitch(privacy,"发送“禁止跟踪”请求",5,"dnt","关","开","关");EdgeSwitch(privacy,"允许站点检查是否已保存付款方式",49,"payment","开","开","关");
    Panel required=PrivacyCard(ref y,"必需诊断数据",null,52);EdgeSwitch(required,"收集保持浏览器安全和正常运行所需的数据",8,"requiredDiagnostic","关","开","关").Enabled=false;
    Panel optional=PrivacyCard(ref y,"可选诊断数据",null,52);EdgeSwitch(optional,"发送有关浏览器使用情况的可选诊断数据",8,"optionalDiagnostic","关","开","关").Enabled=false;
    Panel results=PrivacyCard(ref y,"用于产品改进的搜索结果数据",null,52);EdgeSwitch(results,"允许收集在本浏览器中看到的搜索结果",8,"searchData","关","开","关");
    Panel personal=PrivacyCard(ref y,"个性化和广告",null,52);EdgeSwitch(personal,"允许使用浏览活动个性化广告、搜索、购物和资讯",8,"personalize","关","开","关");
    Panel security=PrivacyCard(ref y,"安全性","管理练习配置中的网站和下载保护。",362);Row(security,"管理证书",2,delegate{OpenQualemexPreview("管理证书","此练习配置没有导入证书。");});
    CheckBox smartScreen=EdgeSwitch(security,"Microsoft Defender SmartScreen",50,"smartScreen","开","开","关");CheckBox pua=EdgeSwitch(security,"阻止可能不需要的应用",94,"pua","关","开","关");
    // Blocking unwanted apps can be changed only while SmartScreen is on.
    smartScreen.CheckedChanged+=delegate{pua.Enabled=smartScreen.Checked;};pua.Enabled=smartScreen.Checked;
    // The clear button stores an empty list and then changes its own caption. The caption resets
    // on the next render.
    EdgeSwitch(security,"网站拼写错误保护",138,"typoProtection","开","开","关");LabelAt(security,"清除以前允许的所有站点",16,180,security.Width-108,34,13,true);Button reset=ButtonAt(security,"清除",new Rectangle(security.Width-76,181,60,31),delegate{Save("typoAllowedSites","");},Canvas,true);reset.Click+=delegate{reset.Text="已清除";};
    // The provider box is usable only when secure DNS is on and the custom provider is chosen, and
    // both radio buttons follow the secure DNS switch.
    CheckBox dns=EdgeSwitch(security,"使用安全的 DNS 指定如何查找网站的网络地址",227,"secureDns","开","开","关");RadioButton currentDns=new RadioButton{Text="使用当前服务提供商",Checked=Preference("dnsMode","current")=="current",Bounds=new Rectangle(21,269,security.Width-40,25)};RadioButton customDns=new RadioButton{Text="请选择服务提供商",Checked=!currentDns.Checked,Bounds=new Rectangle(21,298,security.Width-40,25)};TextBox provider=new TextBox{AccessibleName="DNS 服务提供商地址",Text=Preference("dnsProvider",""),Bounds=new Rectangle(39,326,Math.Min(325,security.Width-57),23)};security.Controls.AddRange(new Control[]{currentDns,customDns,provider});Action updateDns=delegate{currentDns.Enabled=customDns.Enabled=dns.Checked;provider.Enabled=dns.Checked&&customDns.Checked;};
    // Each keystroke in the provider box saves the current text at once.
    currentDns.CheckedChanged+=delegate{if(currentDns.Checked)Save("dnsMode","current");};customDns.CheckedChanged+=delegate{if(customDns.Checked)Save("dnsMode","custom");updateDns();};provider.TextChanged+=delegate{Save("dnsProvider",provider.Text);};dns.CheckedChanged+=delegate{updateDns();};updateDns();
    Panel advanced=PrivacyCard(ref y,"增强的安全性","为所选站点设置增强安全规则。",49);Row(advanced,"管理增强安全站点",3,OpenQualemexEnhancedSecurity);
    Panel service=PrivacyCard(ref y,"服务","选择此练习配置中启用的浏览辅助功能。",362);EdgeSwitch(service,"使用 Web 服务帮助解决导航错误",5,"navigationHelp","关","开","关");EdgeSwitch(service,"找不到网站时建议类似的站点",49,"siteSuggestions","关","开","关");EdgeSwitch(service,"在 Microsoft Edge 中购物，节省时间和金钱",93,"shopping","关","开","关");EdgeSwitch(service,"在 Microsoft Edge 中使用集锦保存内容",137,"collections","开","开","关");
    EdgeSwitch(service,"获取有关使用“发现”浏览相关内容的通知",181,"discover","关","开","关");EdgeSwitch(service,"让 Microsoft Edge 帮助保持标签页井然有序",225,"organizeTabs","关","开","关");Row(service,"地址栏和搜索",268,OpenQualemexAddressOptions);EdgeSwitch(service,"保存历史记录网站的屏幕截图",315,"historyImages","关","开","关");
  }
  /// <summary>
  /// Places a heading, an optional summary and a card at y, then moves y 30 pixels past the card
  /// for the caller's next call.
  /// </summary>
  Panel PrivacyCard(ref int y,string heading,string summary,int height) {
    Heading(heading,y); y+=41; if(summary!=null){LabelAt(sheet,summary,0,y,sheet.Width,34);y+=38;} Panel card=Card(y,height); y+=height+30; return card;
  }
  /// <summary>
  /// The button's width is capped at 143 pixels or half the card. Its Name and Tag mark it as a
  /// link to the section with this title.
  /// </summary>
  void ClearPrivacyRow(Panel card,string title) { int controlWidth=Math.Min(143,card.Width/2-9);LabelAt(card,"立即清除浏览数据",16,4,card.Width-controlWidth-36,38,13,true);Button choose=ButtonAt(card,"选择要清除的内容",new Rectangle(card.Width-controlWidth-15,8,controlWidth,31),delegate{OpenQualemexSection(title);},Canvas,true);choose.Name="qualemex-section";choose.Tag=title; }
  /// <summary>
  /// The default back action re-renders the privacy page. The cookie page passes its own opener and
  /// caption instead.
  /// </summary>
  void OpenQualemexCloseOptions(Action back=null,string parent="隐私、搜索和服务") {
    OpenQualemexDetail("关闭时清除浏览数据",back,parent);LabelAt(sheet,"选择每次关闭浏览器时要清除的内容",0,78,sheet.Width,30);
    // One switch per ClearItems entry, stored as closeClear plus the index, with entry 5 shown
    // under a longer caption.
    Panel panel=Card(117,ClearItems.Length*53+8);for(int n=0;n<ClearItems.Length;n++){string item=n==5?"自动填充表单数据（包括表单和卡）":ClearItems[n];EdgeSwitch(panel,item,n*53+9,"closeClear"+n,"关","开","关");}
    ResizeQualemexSheet(panel.Bottom);
  }
  /// <summary>
  /// Every card is added to the sheet at x = 1 with width contentWidth - 2, and its border is
  /// painted on each redraw.
  /// </summary>
  Panel Card(int y,int height){Panel p=new Panel{BackColor=Color.White,Bounds=new Rectangle(1,y,contentWidth-2,height)};p.Paint+=delegate(object s,PaintEventArgs e){ControlPaint.DrawBorder(e.Graphics,p.ClientRectangle,Line,ButtonBorderStyle.Solid);};sheet.Controls.Add(p);return p;}
  void Heading(string caption,int y){LabelAt(sheet,caption,0,y,contentWidth,36,19,true);}
  /// <summary>
  /// Rows are 42-pixel full-width buttons that draw their own chevron and bottom divider.
  /// </summary>
  void Row(Panel p,string caption,int y,Action action){Button b=ButtonAt(p,caption,new Rectangle(2,y,p.Width-4,42),action,Color.White);b.TextAlign=ContentAlignment.MiddleLeft;b.Padding=new Padding(19,0,0,0);b.Paint+=delegate(object s,PaintEventArgs e){TextRenderer.DrawText(e.Graphics,"›",Font,new Point(b.Width-26,11),Color.Gray);e.Graphics.DrawLine(Pens.Gainsboro,0,b.Height-1,b.Width,b.Height-1);};}
  /// <summary>
  /// Profile page of the simple mode. Its rows open ProfileDetail, and the login button only shows
  /// a message.
  /// </summary>
  void Profile(){
    Heading("你的用户配置",0);Panel card=Card(48,207);PictureBox cover=new PictureBox{Image=banner,SizeMode=PictureBoxSizeMode.StretchImage,Bounds=new Rectangle(1,1,card.Width-2,100)};card.Controls.Add(cover);
    Label avatar=Glyph(card,"\uE77B",18,122,56,58,35);avatar.ForeColor=Color.Gray;LabelAt(card,"用户配置 2",90,124,225,28,16,true);LabelAt(card,"登录以跨设备同步浏览数据",90,148,280,24);Button login=ButtonAt(card,"登录",new Rectangle(card.Width-122,137,100,32),delegate{MessageBox.Show(this,"本题使用本地用户配置。","用户配置 2");},Blue);login.ForeColor=Color.White;
    LabelAt(sheet,"＋    添加用户配置",contentWidth-145,2,145,32);
    Panel settings=Card(265,294);string[] names={"同步","个人信息","密码","付款信息","Microsoft Rewards",ImportTitle,"用户配置首选项"};for(int n=0;n<names.Length;n++){string name=names[n];Row(settings,name,n*42,delegate{ProfileDetail(name);});}
  }
  /// <summary>
  /// Replaces the sheet with a fixed detail card and sets the height itself, because this runs
  /// outside Render.
  /// </summary>
  void ProfileDetail(string name){ClearControls(sheet);Heading(name,0);ButtonAt(sheet,"‹   个人资料",new Rectangle(0,49,120,32),Render,Canvas);Panel p=Card(98,65);LabelAt(p,"用户配置 2",16,12,200,35,15,true);sheet.Height=195;scroll.AutoScrollPosition=Point.Empty;}
  void Startup(){
    // The startup choice is read from a separate text file when that file exists, else from the
    // preference. A change writes both.
    Heading("⏻   Microsoft Edge 启动时",0);Panel p=Card(48,198);string file=Path.Combine(directory,"Edge启动页.txt"),saved=File.Exists(file)?File.ReadAllText(file):Preference("Microsoft Edge 启动时","打开新标签页");string[] opts={"打开新标签页","打开上一个会话中的标签页","打开以下页面"};for(int i=0;i<opts.Length;i++){RadioButton r=new RadioButton{Text=opts[i],Bounds=new Rectangle(15,9+i*39,p.Width-30,33),Checked=opts[i]==saved};r.CheckedChanged+=delegate{if(r.Checked){File.WriteAllText(file,r.Text);Save("Microsoft Edge 启动时",r.Text);}}; p.Controls.Add(r);}LabelAt(p,"页面",48,122,150,28,13,true);LabelAt(p,"清除列表并将其设置为当前打开的所有标签页",48,157,p.Width-58,28);
    Heading("⌂   “开始”按钮",280);Panel homeCard=Card(326,96);Switch(homeCard,"在工具栏上显示“主页”按钮",8);LabelAt(homeCard,"设置“主页”按钮打开的以下内容",16,52,280,28);
    Heading("新标签页",454);Panel newTabCard=Card(502,64);Switch(newTabCard,"预加载新标签页以获得更快的体验",10);
  }
  /// <summary>
  /// The caption doubles as the storage key, with "是" and "否" as stored values and "否" as the
  /// default.
  /// </summary>
  void Switch(Panel panel,string name,int y){EdgeSwitch(panel,name,y,name,"否","是","否");}
  /// <summary>
  /// The switch is checked when the stored value equals on and saves on or off at every change. It
  /// paints itself as a rounded pill, with the knob at x 24 when on and x 5 when off and gray
  /// colours when disabled.
  /// </summary>
  CheckBox EdgeSwitch(Panel panel,string name,int y,string key,string initial="关",string on="开",string off="关"){Label l=LabelAt(panel,name,16,y,panel.Width-79,33,13,true);l.AutoEllipsis=false;CheckBox toggle=new CheckBox {AccessibleName=name,Appearance=Appearance.Button,TextAlign=ContentAlignment.MiddleCenter,FlatStyle=FlatStyle.Flat,Bounds=new Rectangle(panel.Width-57,y+5,44,22),Checked=Preference(key,initial)==on};toggle.FlatAppearance.BorderSize=0;toggle.Paint+=delegate(object sender,PaintEventArgs e){Graphics g=e.Graphics;g.Clear(Color.White);g.SmoothingMode=SmoothingMode.AntiAlias;Color c=toggle.Enabled?(toggle.Checked?Blue:Color.Gray):Color.Gainsboro;using(GraphicsPath p=new GraphicsPath()){p.AddArc(1,1,19,19,90,180);p.AddArc(21,1,19,19,270,180);p.CloseFigure();using(SolidBrush b=new SolidBrush(toggle.Checked?c:Color.White))g.FillPath(b,p);using(Pen pe=new Pen(c))g.DrawPath(pe,p);}g.FillEllipse(toggle.Checked?Brushes.White:(toggle.Enabled?Brushes.Black:Brushes.Silver),toggle.Checked?24:5,5,11,11);if(toggle.Focused)ControlPaint.DrawFocusRectangle(g,toggle.ClientRectangle);};toggle.Name="field-"+key;toggle.CheckedChanged+=delegate{Save(key,toggle.Checked?on:off);toggle.Invalidate();};panel.Controls.Add(toggle);return toggle;}
  void Privacy(){
    Heading("防止跟踪",0);Panel track=Card(48,227);Switch(track,"跟踪防护",9);LabelAt(track,"网站使用跟踪器来收集有关你的浏览的信息。",16,49,track.Width-32,36);
    // The radio buttons are spaced by thirds of the card width and save their text under one key.
    string[] levels={"基本","平衡（推荐）","严格"};for(int i=0;i<3;i++){RadioButton r=new RadioButton{Text=levels[i],Bounds=new Rectangle(18+i*(track.Width-24)/3,100,(track.Width-30)/3,45),Checked=Preference("跟踪防护级别",levels[1])==levels[i]};r.CheckedChanged+=delegate{if(r.Checked)Save("跟踪防护级别",r.Text);};track.Controls.Add(r);}Switch(track,"浏览 InPrivate 时始终使用“严格”跟踪防护",164);
    Heading("清除浏览数据",314);LabelAt(sheet,"这包括历史记录、密码、Cookie 等。将仅删除此用户配置中的数据。",1,353,contentWidth,32);Panel clear=Card(391,90);LabelAt(clear,"立即清除浏览数据",18,5,Math.Max(150,clear.Width-200),36,13,true);ButtonAt(clear,"选择要清除的内容",new Rectangle(clear.Width-155,7,140,32),ShowClearDataDialog,Canvas,true);Row(clear,"选择每次关闭浏览器时要清除的内容",46,delegate{CloseOptions();});
    Heading("隐私",513);Panel priv=Card(558,88);Switch(priv,"发送“禁止跟踪”请求",4);Switch(priv,"允许站点检查是否已保存付款方式",47);
    Heading("必要诊断数据",680);Panel diag=Card(726,59);LabelAt(diag,"Microsoft 收集必要的诊断数据以保护 Microsoft Edge 安全。",16,8,diag.Width-32,40);
    Heading("可选诊断数据",819);Panel opt=Card(875,61);Switch(opt,"通过发送有关使用浏览器的方式、访问的网站和崩溃报告的可选诊断数据，帮助改进 Microsoft 产品。",8);
    Heading("个性化你的 Web 体验",980);Panel pers=Card(1030,68);Switch(pers,"通过允许 Microsoft 使用此帐户的浏览历史记录来个性化设置广告、搜索和新闻",12);
    // The two DNS radio buttons read one key: "是" checks the first, "否" the second, and anything
    // else leaves both unchecked. The provider box follows the second.
    Heading("",1146);LabelAt(sheet,"管理 Microsoft Edge 的安全设置",0,1186,contentWidth,31);Panel sec=Card(1221,264);Switch(sec,"Microsoft Defender SmartScreen",5);Switch(sec,"阻止可能不需要的应用",49);Switch(sec,"使用安全的 DNS 指定如何查找网站的网络地址",91);RadioButton system=new RadioButton{Text="使用当前服务提供商",AccessibleName="使用当前服务提供商",Bounds=new Rectangle(25,138,325,30),Checked=Preference("使用当前服务提供商","")=="是"},other=new RadioButton{Text="请选择服务提供商",Bounds=new Rectangle(25,178,325,30),Checked=Preference("使用当前服务提供商","")=="否"};system.CheckedChanged+=delegate{if(system.Checked)Save("使用当前服务提供商","是");};other.CheckedChanged+=delegate{if(other.Checked)Save("使用当前服务提供商","否");};sec.Controls.Add(system);sec.Controls.Add(other);TextBox provider=new TextBox {AccessibleName="DNS 服务提供商地址", Bounds=new Rectangle(46,217,330,26),Text=Preference("DNS 服务提供商地址",""),Enabled=other.Checked};other.CheckedChanged+=delegate{provider.Enabled=other.Checked;};provider.TextChanged+=delegate{Save("DNS 服务提供商地址",provider.Text);};sec.Controls.Add(provider);
    Heading("",1520);Panel nav=Card(1570,102);Switch(nav,"使用 Web 服务帮助解决导航错误",3);Switch(nav,"提示相似网站的地址错误",52);
  }
  /// <summary>
  /// Simple-mode close options page with one switch per ClearItems entry, keyed by its caption.
  /// </summary>
  void CloseOptions(){ClearControls(sheet);Heading("在关闭时清除浏览数据",0);ButtonAt(sheet,"‹   隐私、搜索和服务",new Rectangle(0,48,185,34),Render,Canvas);Panel p=Card(103,ClearItems.Length*44+10);for(int i=0;i<ClearItems.Length;i++)Switch(p,"关闭时清除"+ClearItems[i],5+i*44);sheet.Height=p.Bottom+33;scroll.AutoScrollPosition=Point.Empty;}
  void OtherSettings(){
    // titles is indexed by page. It holds 15 entries, matching the pages the simple mode can
    // reach.
    string[] titles={"","","自定义外观","","URL 复制和粘贴默认格式","站点权限","Internet Explorer 兼容性","下载设置","家庭安全","语言设置","打印设置","系统","还原设置","跨设备浏览","Microsoft Edge"};
    Heading(Pages[page],0);LabelAt(sheet,titles[page],0,52,contentWidth,36,16,true);Panel box=Card(98,82);
    switch(page){case 2:Choice(box,"整体外观",new[]{"系统默认","浅色","深色"});Heading("自定义工具栏",215);string[] tools={"显示收藏夹栏","显示主页按钮","显示下载按钮","显示历史按钮","显示“集锦”按钮","显示 Internet Explorer 模式按钮","显示“数学求解器”按钮","显示网页捕获按钮","显示“共享”按钮","显示反馈按钮"};Panel toolCard=Card(267,tools.Length*48+2);for(int i=0;i<tools.Length;i++)Switch(toolCard,tools[i],i*48+6);Heading("上下文菜单",765);Panel menu=Card(808,99);LabelAt(menu,"选择文本时的微型菜单",16,5,menu.Width-32,40,13,true);Switch(menu,"选择 PDF 中的文本时显示浮动菜单",50);Heading("自定义浏览器",958);Panel tabs=Card(1004,61);Switch(tabs,"在关闭多个标签页之前询问",11);break;
    case 4:Choice(box,"默认格式",new[]{"链接","纯文本"});break;
    case 5:Switch(box,"允许站点保存和读取 Cookie 数据",18);break;
    case 6:Choice(box,"允许在 Internet Explorer 模式下重新加载网站",new[]{"默认","允许","不允许"});break;
    case 7:Switch(box,"每次下载时询问我该做些什么",18);break;
    case 8:LabelAt(box,"使用家庭安全管理家庭组的浏览体验",16,15,box.Width-32,40);break;
    case 9:Choice(box,"首选语言",new[]{"中文（简体）","英语"});break;
    case 10:Switch(box,"使用系统打印对话框",18);break;
    case 11:Switch(box,"使用硬件加速（如果可用）",18);break;
    // After confirmation, reset empties the settings and deletes the settings file and the startup
    // text file, plus the values file in reference mode, then re-renders.
    case 12:Row(box,"将设置还原为其默认值",12,delegate{if(MessageBox.Show(this,"还原本题的浏览器偏好设置？","重置设置",MessageBoxButtons.OKCancel)==DialogResult.OK){settings.Clear();File.Delete(SettingsFile);File.Delete(Path.Combine(directory,"Edge启动页.txt"));if(reference)File.Delete(Path.Combine(directory,"设置.json"));Render();}});break;
    case 13:LabelAt(box,"登录以跨设备同步浏览数据",16,15,box.Width-32,40);break;
    case 14:LabelAt(box,"Microsoft Edge",16,15,box.Width-32,40,20,true);break;}
  }
  /// <summary>
  /// A stored value missing from choices leaves the combo with no selection.
  /// </summary>
  void Choice(Panel p,string name,string[] choices){LabelAt(p,name,16,15,p.Width-242,40,13,true);ComboBox c=new ComboBox{AccessibleName=name,DropDownStyle=ComboBoxStyle.DropDownList,Bounds=new Rectangle(p.Width-211,23,195,30)};c.Items.AddRange(choices);c.SelectedItem=Preference(name,choices[0]);c.SelectedIndexChanged+=delegate{Save(name,c.Text);};p.Controls.Add(c);}
  /// <summary>
  /// Shows a modal, borderless form over the window's client area. Its background is a darkened
  /// snapshot of the window, and it holds a centred clear-data panel.
  /// </summary>
  void ShowClearDataDialog(){
    // The window is drawn into a bitmap and covered with translucent black. The bitmap lives until
    // the overlay closes.
    using(Bitmap shot=new Bitmap(ClientSize.Width,ClientSize.Height)){DrawToBitmap(shot,new Rectangle(Point.Empty,shot.Size));using(Graphics g=Graphics.FromImage(shot))using(SolidBrush dim=new SolidBrush(Color.FromArgb(85,0,0,0)))g.FillRectangle(dim,0,0,shot.Width,shot.Height);
      using(Form overlay=new Form{Text="清除浏览数据",FormBorderStyle=FormBorderStyle.None,ShowInTaskbar=false,StartPosition=FormStartPosition.Manual,Bounds=RectangleToScreen(ClientRectangle),Font=Font,AutoScaleMode=AutoScaleMode.None,KeyPreview=true}){overlay.BackgroundImage=shot;overlay.BackgroundImageLayout=ImageLayout.Stretch;Panel dialog=new Panel{Size=new Size(Math.Min(420,overlay.Width-20),Math.Min(412,overlay.Height-16)),BackColor=Color.White};dialog.Location=new Point((overlay.Width-dialog.Width)/2,(overlay.Height-dialog.Height)/2);overlay.Controls.Add(dialog);
    // In reference mode the time range comes from the stored preference. Otherwise it comes from
    // previous[0], and a value not in TimeRanges leaves the combo unselected.
    LabelAt(dialog,"清除浏览数据",26,15,268,44,20,true);Symbol(dialog,"关闭","\uE711",dialog.Width-36,5,30,28,Color.White,overlay.Close);LabelAt(dialog,"时间范围",26,62,240,27);ComboBox time=new ComboBox {AccessibleName="时间范围",Bounds=new Rectangle(26,94,dialog.Width-52,31),DropDownStyle=ComboBoxStyle.DropDownList};time.Items.AddRange(TimeRanges);time.SelectedItem=reference?Preference("上次时间范围",TimeRanges[0]):previous[0];dialog.Controls.Add(time);Panel list=new Panel{Bounds=new Rectangle(23,139,dialog.Width-44,dialog.Height-218),AutoScroll=true};dialog.Controls.Add(list);string[] details={"无","无","无","释放的空间小于 36.8 MB。下次访问时，有些网站的加载速度可能会变慢。","已保存的密码","包括表单和卡片","网站的访问权限"};var checks=new CheckBox[ClearItems.Length];
    // Each checkbox takes 48 pixels with its details text 23 pixels lower. details must stay
    // parallel to ClearItems.
    for(int i=0;i<checks.Length;i++){CheckBox c=new CheckBox{Text=ClearItems[i],AccessibleName=ClearItems[i],Bounds=new Rectangle(5,i*48,list.Width-35,24)};list.Controls.Add(c);checks[i]=c;LabelAt(list,details[i],24,23 + i*48,list.Width-50,24,11);}
    // Reference mode saves the time range and the checked captions joined with "、". Otherwise
    // three values are written to the values file through a temporary file: the time, whether
    // history was cleared, and whether only the cache item was chosen besides history. Checking
    // history and cache gives [time, "已清除", "仅缓存的图像和文件"].
    int buttonWidth=(dialog.Width-75)/2;Button ok=ButtonAt(dialog,"立即清除",new Rectangle(26,dialog.Height-56,buttonWidth,35),delegate{if(reference){Save("上次时间范围",time.Text);Save("清除浏览数据",string.Join("、",checks.Where(c=>c.Checked).Select(c=>c.Text)));overlay.DialogResult=DialogResult.OK;}else{string[] selected={time.Text,checks[0].Checked?"已清除":"未清除",checks.Where((c,i)=>i!=0&&i!=3).All(c=>!c.Checked)&&checks[3].Checked?"仅缓存的图像和文件":"其他选择"};string target=Path.Combine(directory,"设置.json"),temporary=target+".tmp";File.WriteAllText(temporary,json.Serialize(selected),new UTF8Encoding(false));if(File.Exists(target))File.Replace(temporary,target,null);else File.Move(temporary,target);Array.Copy(selected,previous,3);overlay.DialogResult=DialogResult.OK;}},Blue);ok.ForeColor=Color.White;Button cancel=ButtonAt(dialog,"取消",new Rectangle(dialog.Width-buttonWidth-26,dialog.Height-56,buttonWidth,35),overlay.Close,Color.FromArgb(237,237,237));overlay.CancelButton=cancel;
    // Clearing needs at least one checked item, and outside reference mode also a selected time
    // range.
    Action validate=delegate{ok.Enabled=(reference||time.SelectedIndex>=0)&&checks.Any(c=>c.Checked);};validate();time.SelectedIndexChanged+=delegate{validate();};foreach(CheckBox c in checks)c.CheckedChanged+=delegate{validate();};
    overlay.ShowDialog(this);}}
  }
  /// <summary>
  /// Lists the cookie entry, all sites, recent activity and one row per permission. Each row shows
  /// its current state under the name.
  /// </summary>
  void RenderQualemexSitePermissions() {
    address.Text = "edge://settings/content";
    Heading("Cookie 和已存储数据", 0);
    LabelAt(sheet,"管理网站在当前练习配置中保存的数据。",0,39,sheet.Width,30);
    Row(Card(79,49),"管理和删除 Cookie 和站点数据",3,OpenQualemexCookies);
    Heading("站点权限",160);Row(Card(204,51),"所有站点",4,delegate{OpenQualemexSiteList(false);});
    Panel recent=Card(271,80);LabelAt(recent,"近期活动",16,4,recent.Width-32,30,14,true);LabelAt(recent,Preference("recentSitePermission","最近没有权限更改。"),16,37,recent.Width-32,28,13).ForeColor=Color.DimGray;
    Panel all=Card(369,55+PermissionNames.Length*55);LabelAt(all,"所有权限",16,6,all.Width-32,36,14,true);
    // The default mode gives the toggle's default, off for blocked permissions. When on, the row
    // shows the mode, or "已允许" for blocked defaults; when off it shows "已阻止". Zoom always shows
    // fixed text, and clicking the status label clicks the row.
    for(int n=0;n<PermissionNames.Length;n++){string name=PermissionNames[n],mode=PermissionMode(name),status=Preference("permission:"+name,mode=="已阻止"?"关":"开")=="开"?(mode=="已阻止"?"已允许":mode):"已阻止";if(name=="缩放级别")status="查看网站的缩放设置";int y=48+n*55;Row(all,name,y,delegate{OpenQualemexPermission(name);});Button row=all.Controls.OfType<Button>().Last();row.Height=54;row.TextAlign=ContentAlignment.TopLeft;row.Padding=new Padding(19,6,22,0);Label value=LabelAt(row,status,19,27,row.Width-48,21,12);value.ForeColor=Color.DimGray;value.Click+=delegate{row.PerformClick();};}
    ResizeQualemexSheet(all.Bottom);
  }
  /// <summary>
  /// Sorts a permission into one of four defaults. Names in neither list, such as camera, fall to
  /// "首先询问".
  /// </summary>
  static string PermissionMode(string name) {
    string[] blocked={"弹出窗口和重定向","侵入性广告","不安全的内容"};
    if(blocked.Contains(name))return "已阻止";if(name=="图像")return "全部显示";
    string[] silent={"运动或光传感器","JavaScript","后台同步","协议处理程序","付款处理程序","画中画控件","放大图像","受保护的内容 ID","字体"};
    return silent.Contains(name)?"已允许":"首先询问";
  }
  /// <summary>
  /// With no back action the page returns to the permissions list. A supplied back action, used
  /// from accessibility, shows that parent instead.
  /// </summary>
  void OpenQualemexPermission(string name, Action back = null) {
    string path;OpenQualemexDetail(name,back??new Action(Render),back==null?"站点权限":"辅助功能");if(PermissionPaths.TryGetValue(name,out path))address.Text="edge://settings/content/"+path;
    int y=88;
    // The microphone page adds a device card first and moves the rest down by 68 pixels.
    if(name=="麦克风"){Panel device=Card(y,52);LabelAt(device,"麦克风",15,5,100,38,13,true);int width=Math.Min(300,device.Width-125);EdgeChoice(device,"麦克风设备","microphoneDevice",new[]{"麦克风 (Realtek High Definition Audio)"},device.Width-width-15,12,width);y+=68;}
    // Zoom has no switch or lists, only an empty card, and stops here.
    if(name=="缩放级别"){Panel empty=Card(y,62);LabelAt(empty,"没有保存的网站缩放设置。",16,8,empty.Width-32,41,13);ResizeQualemexSheet(empty.Bottom);return;}
    Panel enabledCard=Card(y,70);string defaultMode=PermissionMode(name),title=defaultMode=="首先询问"?"访问前询问（推荐）":"允许（推荐）";
    // The switch shares the "permission:" key read by the permissions list, so both pages agree.
    CheckBox enabled=EdgeSwitch(enabledCard,title,8,"permission:"+name,defaultMode=="已阻止"?"关":"开");LabelAt(enabledCard,"关闭后会阻止此权限。",16,39,enabledCard.Width-32,23,12).ForeColor=Color.DimGray;
    // Each change records the permission and its new state as the recent activity text.
    enabled.CheckedChanged+=delegate{Save("recentSitePermission",name+" · "+(enabled.Checked?(defaultMode=="已阻止"?"已允许":defaultMode):"已阻止"));};
    Panel blocked=EmptySiteCard(enabledCard.Bottom+18,"阻止","没有可用的网站");
    ResizeQualemexSheet(EmptySiteCard(blocked.Bottom+18,"允许","没有可用的网站").Bottom);
  }

  /// <summary>
  /// Shows the cookie switches, the three cookie site lists and an empty temporary list. Every list
  /// change reopens this page.
  /// </summary>
  void OpenQualemexCookies() {
    OpenQualemexDetail("Cookie 和网站数据", delegate { Render(); }, "Cookie 和已存储数据");
    address.Text = CookieRoute;
    Panel site = Card(88,184);CheckBox cookies=EdgeSwitch(site,"允许站点保存和读取 Cookie 数据（推荐）",5,"saveCookies");CheckBox third=EdgeSwitch(site,"阻止第三方 Cookie",48,"blockThirdPartyCookies");
    // Blocking third-party cookies is available only while cookies are allowed.
    Action update=delegate{third.Enabled=cookies.Checked;};cookies.CheckedChanged+=delegate{update();};update();EdgeSwitch(site,"预加载页面以更快浏览和搜索",92,"preloadCookiePages");
    Row(site,"查看所有 Cookie 和站点数据",135,delegate{OpenQualemexSiteList(true);});
    int y=site.Bottom+17;string[] titles={"阻止","允许","退出时清除"},descriptions={"阻止名单中的站点保存和读取 Cookie。","允许名单中的站点保存 Cookie。","关闭时清除此名单中站点的 Cookie。"};
    // Each card is placed 17 pixels below the previous one. Only the lists after the first show
    // the close-options link.
    for(int n=0;n<CookieKeys.Length;n++){Panel panel=CookieSiteCard(y,titles[n],CookieKeys[n],descriptions[n],n!=0);y=panel.Bottom+17;}
    Panel temporary=EmptySiteCard(y,"暂时允许的 Cookie 和站点数据","未添加站点");
    ResizeQualemexSheet(temporary.Bottom);
  }

  /// <summary>
  /// Renders one cookie list. The description narrows when the close-options link shares its row.
  /// </summary>
  Panel CookieSiteCard(int y,string title,string key,string description,bool closeLink) {
    string[] sites=EdgeEntries(key);Panel panel=Card(y,76+sites.Length*34);
    LabelAt(panel,title,16,6,panel.Width-105,27,14,true);LabelAt(panel,description,16,34,panel.Width-(closeLink?187:103),24,12).ForeColor=Color.DimGray;
    if(closeLink){Button details=ButtonAt(panel,"关闭时清除浏览数据",new Rectangle(panel.Width-165,36,147,27),delegate{OpenQualemexCloseOptions(OpenQualemexCookies,"Cookie 和网站数据");},Color.White,false);details.ForeColor=Blue;}
    // A leading "[*.]" is kept but left out of validation, so "[*.]Example.com" is stored as
    // "[*.]example.com". The save rewrites all three lists, appending the site here and removing
    // it from the others, so a site belongs to at most one list.
    ButtonAt(panel,"添加",new Rectangle(panel.Width-76,7,60,28),delegate{OpenEdgeTextDialog("添加站点",new[]{"站点"},new[]{""},delegate(string[] input){bool all=input[0].StartsWith("[*.]",StringComparison.Ordinal);Uri ignored;if(!TryEdgeWebAddress(all?input[0].Substring(4):input[0],out ignored))return"请输入有效的站点地址。";string site=(all?"[*.]":"")+ignored.Authority.ToLowerInvariant();if(sites.Contains(site,StringComparer.OrdinalIgnoreCase))return"此站点已在名单中。";Dictionary<string,string> changes=CookieKeys.ToDictionary(other=>other,other=>string.Join("|",(other==key?sites.Concat(new[]{site}):EdgeEntries(other).Where(entry=>!entry.Equals(site,StringComparison.OrdinalIgnoreCase)))));changes["recentSitePermission"]=site+" · Cookie "+title;SaveChanges(changes);return null;},OpenQualemexCookies);},Canvas,true).AccessibleName="添加"+title+"站点";
    // Deletion rewrites only this list and reopens the cookie page.
    for(int n=0;n<sites.Length;n++){string site=sites[n];LabelAt(panel,site,16,63+n*34,panel.Width-102,31,13);ButtonAt(panel,"删除",new Rectangle(panel.Width-76,64+n*34,60,27),delegate{Save(key,string.Join("|",sites.Where(entry=>entry!=site)));OpenQualemexCookies();},Canvas,true).AccessibleName="删除 "+site;}
    return panel;
  }

  Panel EmptySiteCard(int y,string heading,string empty) {
    Panel panel=Card(y,80);LabelAt(panel,heading,16,6,panel.Width-32,30,14,true);LabelAt(panel,empty,16,43,panel.Width-32,28,12).ForeColor=Color.DimGray;return panel;
  }

  /// <summary>
  /// The cookie variant always shows its empty card. The all-sites variant lists the union of the
  /// three cookie lists.
  /// </summary>
  void OpenQualemexSiteList(bool cookies) {
    string title=cookies?"所有 Cookie 和站点数据":"所有站点";OpenQualemexDetail(title,cookies?(Action)OpenQualemexCookies:Render,cookies?"Cookie 和网站数据":"站点权限");
    string[] sites=cookies?new string[0]:CookieKeys.SelectMany(key=>EdgeEntries(key)).Distinct().ToArray();
    if(sites.Length==0){ResizeQualemexSheet(EmptySiteCard(88,title,cookies?"没有已存储的练习 Cookie。":"没有已配置的站点。").Bottom);return;}
    Panel panel=Card(88,45+sites.Length*33);LabelAt(panel,"配置过 Cookie 权限的站点",16,5,panel.Width-32,33,14,true);for(int n=0;n<sites.Length;n++)LabelAt(panel,sites[n],16,40+n*33,panel.Width-32,30,13);ResizeQualemexSheet(panel.Bottom);
  }

  bool TryQualemexSiteRoute(string target) {
    // Site routes exist only in the qualemex mode.
    if(qualemexPages==null)return false;
    // Navigate renders the content page first and the detail page then replaces the sheet, so
    // history records the content page.
    if(target.Equals(CookieRoute,StringComparison.OrdinalIgnoreCase)){Navigate(Array.IndexOf(Paths,"content"));OpenQualemexCookies();return true;}
    foreach(KeyValuePair<string,string> permission in PermissionPaths)if(target.Equals("edge://settings/content/"+permission.Value,StringComparison.OrdinalIgnoreCase)){Navigate(Array.IndexOf(Paths,"content"));OpenQualemexPermission(permission.Key);return true;}
    return false;
  }
  /// <summary>
  /// answers must hold at least three entries, because the clear dialog reads previous[0] and
  /// copies three values into previous.
  /// </summary>
  public EdgePrivacyWindow(Question question,string workspace,string[] answers,JavaScriptSerializer serializer) {
    directory=workspace;json=serializer;reference=question.wz2026;criteria=question.steps;previous=(string[])answers.Clone();if(question.environment=="qualemex-edge")qualemexPages=QualemexSettings.Pages(question.environment);
    // A missing settings file starts an empty dictionary, and Preference then falls back to the
    // criteria.
    settings=File.Exists(SettingsFile)?json.Deserialize<Dictionary<string,string>>(File.ReadAllText(SettingsFile)):new Dictionary<string,string>();
    // Image.FromStream needs its stream to stay open, so the image is copied into a new Bitmap
    // before the resource stream is closed.
    using(Stream source=GetType().Assembly.GetManifestResourceStream("EdgeProfileBanner.png"))using(Image image=Image.FromStream(source))banner=new Bitmap(image);
    // The window is borderless, with a smaller client size in the qualemex mode, and is capped to
    // the primary screen's working area. KeyPreview lets the form see keys before focused
    // controls.
    Text="Microsoft Edge · 模拟操作环境";FormBorderStyle=FormBorderStyle.None;AutoScaleMode=AutoScaleMode.None;StartPosition=FormStartPosition.CenterScreen;Font=new Font("Microsoft YaHei UI",13,GraphicsUnit.Pixel);Rectangle area=Screen.PrimaryScreen.WorkingArea;ClientSize=new Size(Math.Min(qualemexPages==null?1350:1260,area.Width),Math.Min(qualemexPages==null?800:670,area.Height));MinimumSize=new Size(Math.Min(740,area.Width),Math.Min(450,area.Height));MaximizedBounds=area;Padding=new Padding(1);BackColor=Line;KeyPreview=true;
    tabs.Dock=DockStyle.Top;tabs.Height=39;tabs.BackColor=Bar;toolbar.Dock=DockStyle.Top;toolbar.Height=39;toolbar.BackColor=Canvas;sidebar.Dock=DockStyle.Left;sidebar.BackColor=Canvas;scroll.Dock=DockStyle.Fill;scroll.BackColor=Canvas;scroll.AutoScroll=true;sheet.BackColor=Canvas;
    // Later-added docked controls dock first, so tabs sits at the very top, the toolbar under it,
    // the sidebar on the left, and scroll fills the rest.
    Controls.Add(scroll);Controls.Add(sidebar);Controls.Add(toolbar);Controls.Add(tabs);scroll.Controls.Add(sheet);
    // Caption buttons go on the tab strip unless the qualemex mode adds its own top bar, which
    // docks above the tabs.
    Panel windowButtons=tabs;
    if(qualemexPages!=null){
      windowButtons=new Panel{Dock=DockStyle.Top,Height=30,BackColor=Color.FromArgb(240,240,240)};Controls.Add(windowButtons);
      Label disclaimer=LabelAt(windowButtons,"Microsoft Edge 设置    注意：本程序为模拟环境，所有设置的更改不影响浏览器的设置。",13,0,Math.Max(100,ClientSize.Width-171),29,12);disclaimer.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;DragSurface(windowButtons);DragSurface(disclaimer);
    }
    // LayoutPage runs before Navigate(0) while page is still -1, so the first render happens
    // exactly once, from Navigate.
    BuildChrome(windowButtons);BuildSidebar();Resize+=delegate{LayoutPage();};LayoutPage();Navigate(0);
    // Escape closes an open dialog, Alt with Left or Right moves through history,
    // Ctrl+Shift+Delete opens clearing, and Ctrl+W closes the window.
    KeyDown+=delegate(object sender,KeyEventArgs e){
      if(e.KeyCode==Keys.Escape&&qualemexDialog!=null){CloseQualemexDialog();e.SuppressKeyPress=true;}
      else if(e.Alt&&(e.KeyCode==Keys.Left||e.KeyCode==Keys.Right)){MoveHistory(e.KeyCode==Keys.Left?-1:1);e.Handled=true;}
      else if(e.Control&&e.Shift&&e.KeyCode==Keys.Delete){OpenClearData();e.SuppressKeyPress=true;}
      else if(e.Control&&e.KeyCode==Keys.W){Close();e.SuppressKeyPress=true;}
    };
  }
  protected override void Dispose(bool disposing){if(disposing&&banner!=null)banner.Dispose();base.Dispose(disposing);}
  void ToggleSize(){WindowState=WindowState==FormWindowState.Maximized?FormWindowState.Normal:FormWindowState.Maximized;}
  /// <summary>
  /// A left press releases mouse capture and sends the window the message 0xA1 with parameter 2, so
  /// the borderless window can be dragged from this control. A double click toggles maximize.
  /// </summary>
  void DragSurface(Control surface){surface.MouseDown+=delegate(object sender,MouseEventArgs e){if(e.Button==MouseButtons.Left){try{ReleaseCapture();}catch(EntryPointNotFoundException){return;}catch(DllNotFoundException){return;}SendMessage(Handle,0xA1,new IntPtr(2),IntPtr.Zero);}};surface.DoubleClick+=delegate{ToggleSize();};}
  protected override void WndProc(ref Message m){
    // Runs the default handling first, then changes the result of message 0x84 only in the normal
    // window state. LParam is split into signed low and high 16-bit halves as screen x and y.
    base.WndProc(ref m);if(m.Msg!=0x84||WindowState!=FormWindowState.Normal)return;Point screen=new Point(unchecked((int)(short)m.LParam.ToInt64()),unchecked((int)(short)(m.LParam.ToInt64()>>16)));Point client=PointToClient(screen);
    // Points in the bottom 5 pixels get one of three results depending on whether they are near
    // the left corner, the right corner or between. Points within 2 pixels of a side get one of
    // two results.
    if(client.Y>=Height-5) m.Result=new IntPtr(client.X<=5?16:client.X>=Width-5?17:15);
    else if(client.X<=2||client.X>=Width-2) m.Result=new IntPtr(client.X<=2?10:11);
  }
  /// <summary>
  /// Disposing a child removes it from the parent, so the loop ends. Controls.Clear would remove
  /// the children without disposing them.
  /// </summary>
  static void ClearControls(Control parent){while(parent.Controls.Count>0)parent.Controls[0].Dispose();}
  /// <summary>
  /// Every label uses a pixel-sized font, ellipsis and a transparent background, and is added to
  /// owner before it is returned.
  /// </summary>
  static Label LabelAt(Control owner,string text,int x,int y,int w,int h,int pixels=13,bool bold=false){Label l=new Label {Text=text,Bounds=new Rectangle(x,y,w,h),AutoEllipsis=true,TextAlign=ContentAlignment.MiddleLeft,Font=new Font("Microsoft YaHei UI",pixels,bold?FontStyle.Bold:FontStyle.Regular,GraphicsUnit.Pixel),ForeColor=Ink,BackColor=Color.Transparent};owner.Controls.Add(l);return l;}
  static Label Glyph(Control owner,string glyph,int x,int y,int w,int h,int size=16){Label l=LabelAt(owner,glyph,x,y,w,h);l.Font=new Font("Segoe MDL2 Assets",size,GraphicsUnit.Pixel);l.TextAlign=ContentAlignment.MiddleCenter;return l;}
  /// <summary>
  /// Flat button whose click runs action. A 1-pixel line-coloured border is drawn only when border
  /// is true.
  /// </summary>
  static Button ButtonAt(Control parent,string text,Rectangle bounds,Action action,Color color,bool border=false){Button b=new Button {Text=text,AccessibleName=text,Bounds=bounds,FlatStyle=FlatStyle.Flat,BackColor=color,ForeColor=Ink,UseVisualStyleBackColor=false,Cursor=Cursors.Hand,Margin=Padding.Empty};b.FlatAppearance.BorderSize=border?1:0;b.FlatAppearance.BorderColor=Line;b.Click+=delegate{action();};parent.Controls.Add(b);return b;}
  Button Symbol(Control parent,string name,string glyph,int x,int y,int w,int h,Color color,Action action){Button b=ButtonAt(parent,glyph,new Rectangle(x,y,w,h),action,color);b.AccessibleName=name;b.Font=new Font("Segoe MDL2 Assets",15,GraphicsUnit.Pixel);return b;}
  /// <summary>
  /// Builds the tab strip, the caption buttons, the navigation buttons, the address bar and the
  /// settings menu.
  /// </summary>
  void BuildChrome(Panel windowButtons){
    DragSurface(tabs);Glyph(tabs,"\uE8A5",4,0,31,39,16);Panel pill=new Panel {BackColor=Canvas,Bounds=new Rectangle(40,5,238,34)};tabs.Controls.Add(pill);Glyph(pill,"\uE713",6,0,28,32,16);Label title=LabelAt(pill,"设置",38,0,150,32);DragSurface(title);DragSurface(pill);Symbol(pill,"关闭标签页","\uE711",209,1,28,30,Canvas,Close);
    Glyph(tabs,"\uE710",279,2,27,34,16);
    Action[] captionActions={delegate{WindowState=FormWindowState.Minimized;},ToggleSize,Close};string[] captionNames={"最小化","最大化或还原","关闭窗口"},glyphs={"\uE921","\uE922","\uE8BB"};
    // The three caption buttons are placed 45 pixels apart from the right edge and anchored there.
    // The last one turns salmon on hover.
    for(int n=0;n<3;n++){Button button=Symbol(windowButtons,captionNames[n],glyphs[n],windowButtons.Width-(3-n)*45,0,45,qualemexPages==null?33:29,windowButtons.BackColor,captionActions[n]);button.Anchor=AnchorStyles.Top|AnchorStyles.Right;if(n==2)button.FlatAppearance.MouseOverBackColor=Color.Salmon;}
    // The back and forward buttons are kept in fields so Render can enable them from the history
    // position.
    back=Symbol(toolbar,"后退","\uE72B",3,2,38,34,Canvas,delegate{MoveHistory(-1);});forward=Symbol(toolbar,"前进","\uE72A",43,2,38,34,Canvas,delegate{MoveHistory(1);});Symbol(toolbar,"刷新","\uE72C",87,2,35,34,Canvas,Render);
    Panel url=new Panel {Bounds=new Rectangle(135,4,Math.Max(50,toolbar.Width-327),31),BackColor=Color.White,Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right};
    toolbar.Controls.Add(url);toolbar.Resize+=delegate{url.Width=Math.Max(100,toolbar.Width-330);};
    Glyph(url,"\uE774",7,1,28,28,16);LabelAt(url,"Edge   |",37,0,51,29);
    address.BorderStyle=BorderStyle.None;address.Location=new Point(94,5);address.Width=300;address.BackColor=Color.White;address.AccessibleName="地址栏";
    address.KeyDown+=delegate(object sender,KeyEventArgs e){
      if(e.KeyCode!=Keys.Return)return;
      // The family safety address is accepted only in the qualemex mode, where Render also writes
      // it for that page.
      if(qualemexPages!=null&&address.Text.Trim().Equals("edge://settings/familySafety",StringComparison.OrdinalIgnoreCase)){Navigate(Array.IndexOf(Paths,"family"));e.SuppressKeyPress=true;return;}
      if(TryQualemexSiteRoute(address.Text.Trim())){e.SuppressKeyPress=true;return;}
      int match=Array.FindIndex(Paths,p=>string.Equals(address.Text.Trim(),"edge://settings/"+p,StringComparison.OrdinalIgnoreCase));
      // The simple mode refuses the last two paths. Any unknown address is replaced by the current
      // page's address.
      if(match>=0 && (qualemexPages != null || match < Pages.Length - 2)) Navigate(match);else address.Text="edge://settings/"+Paths[page];
      e.SuppressKeyPress=true;
    };
    url.Controls.Add(address);Label star=Glyph(url,"\uE735",url.Width-30,0,28,29,16);star.Anchor=AnchorStyles.Top|AnchorStyles.Right;
    string[] icons={"\uE734","\uE8C8","\uE77B"};for(int n=0;n<icons.Length;n++){Label l=Glyph(toolbar,icons[n],toolbar.Width-183+n*45,0,38,36,16);l.Anchor=AnchorStyles.Top|AnchorStyles.Right;}
    ContextMenuStrip settingsMenu = new ContextMenuStrip();
    settingsMenu.Items.Add("设置", null, delegate { Navigate(0); });
    settingsMenu.Items.Add("清除浏览数据", null, delegate { OpenClearData(); });
    // The menu opens under the right end of the toolbar and also serves as the button's
    // right-click menu.
    Button more=Symbol(toolbar,"设置及其他","\uE712",toolbar.Width-43,1,39,35,Canvas,delegate{settingsMenu.Show(toolbar,new Point(toolbar.Width-153,34));});
    more.Anchor=AnchorStyles.Top|AnchorStyles.Right;
    more.ContextMenuStrip = settingsMenu;
  }
  /// <summary>
  /// Builds the search box and the navigation list, and filters the list while typing.
  /// </summary>
  void BuildSidebar(){
    sidebar.Paint+=delegate(object s,PaintEventArgs e){e.Graphics.DrawLine(Pens.Silver,sidebar.Width-1,0,sidebar.Width-1,sidebar.Height);};
    Label title=LabelAt(sidebar,"设置",39,32,120,39,23,true);Panel find=new Panel {Location=new Point(36,80),Size=new Size(230,34),BackColor=Color.White,BorderStyle=BorderStyle.FixedSingle};sidebar.Controls.Add(find);
    Glyph(find,"\uE721",4,1,28,29,14);search.BorderStyle=BorderStyle.None;search.Bounds=new Rectangle(36,5,150,22);search.AccessibleName="搜索设置";find.Controls.Add(search);
    Button clear=Symbol(find,"清空搜索","\uE711",196,0,30,30,Color.White,delegate{search.Clear();search.Focus();});clear.Anchor=AnchorStyles.Top|AnchorStyles.Right;
    navList.Location=new Point(36,122);navList.AutoScroll=true;sidebar.Controls.Add(navList);
    // The simple mode lists the first 15 pages in order. The qualemex mode lists all 17 in its own
    // order.
    int[] order=qualemexPages==null?Enumerable.Range(0,Pages.Length-2).ToArray():new[]{0,1,2,15,3,4,5,6,9,7,16,11,8,10,13,12,14};
    // n is copied per row so each button navigates to its own page. links is indexed by page, not
    // by row.
    for(int row=0;row<order.Length;row++){int n=order[row];Button b=ButtonAt(navList,Pages[n],new Rectangle(0,row*32,235,32),delegate{Navigate(n);},Canvas);if(qualemexPages!=null&&Paths[n]=="system"){b.Text="系统和性能";b.AccessibleName="系统";}b.Name="edge-nav";b.TextAlign=ContentAlignment.MiddleLeft;b.Padding=new Padding(46,0,0,0);links[n]=b;
      // Each button paints its page icon and, when it is the current page, a blue accent bar at
      // its left edge.
      b.Paint+=delegate(object s,PaintEventArgs e){using(Font f=new Font("Segoe MDL2 Assets",15,GraphicsUnit.Pixel))TextRenderer.DrawText(e.Graphics,Icons[n],f,new Rectangle(10,0,30,32),Ink,TextFormatFlags.HorizontalCenter|TextFormatFlags.VerticalCenter);if(page==n){using(SolidBrush accent=new SolidBrush(Blue))e.Graphics.FillRectangle(accent,1,8,4,16);}};}
    // The search box, the list and every link follow the sidebar width, with the box at least 120
    // pixels wide.
    Action fit=delegate{find.Width=Math.Max(120,sidebar.Width-58);search.Width=find.Width-78;navList.Size=new Size(find.Width+18,Math.Max(40,sidebar.Height-navList.Top-8));foreach(int n in order)links[n].Width=find.Width;};
    sidebar.Resize+=delegate{fit();};fit();
    // Matching is a case-sensitive Contains on the button text. Visible buttons are restacked at
    // 32 pixels each from the top, so hidden rows leave no gaps.
    search.TextChanged+=delegate{navList.AutoScrollPosition=Point.Empty;int visible=0;foreach(int n in order){Button b=links[n];b.Visible=b.Text.Contains(search.Text.Trim());if(b.Visible)b.Top=32*visible++;}};
  }
  /// <summary>
  /// Always moves to page 1 first, so the dialog opens over the privacy page.
  /// </summary>
  void OpenClearData(){Navigate(1);if(qualemexPages==null)ShowClearDataDialog();else OpenQualemexSection("清除浏览数据");}
  /// <summary>
  /// Navigating to a different page drops any forward entries before recording it. History [0,1,2]
  /// with cursor 0 becomes [0,5] after Navigate(5), while the same page only re-renders.
  /// </summary>
  void Navigate(int n){
    if(n!=page){if(cursor+1<history.Count)history.RemoveRange(cursor+1,history.Count-cursor-1);history.Add(n);cursor=history.Count-1;}
    page=n;qualemexPage=null;Render();
  }
  /// <summary>
  /// Moves the cursor, ignoring steps past either end, and shows that page's top level.
  /// </summary>
  void MoveHistory(int direction){int next=cursor+direction;if(next<0||next>=history.Count)return;cursor=next;page=history[cursor];qualemexPage=null;Render();}
  /// <summary>
  /// The sidebar width is a quarter of the client width held between 203 and 337. For 1000 pixels
  /// of scroll area the margin is 51 and the content width is min(820, 1000-102-16) = 820. A
  /// re-render happens only when that width changes.
  /// </summary>
  void LayoutPage(){sidebar.Width=Math.Min(337,Math.Max(203,ClientSize.Width/4));int available=scroll.ClientSize.Width,margin=Math.Max(18,Math.Min(51,available/17));int width=Math.Min(820,Math.Max(300,available-2*margin-16));if(contentWidth!=width){contentWidth=width;if(page>=0)Render();}sheet.Left=margin;}
  void Render(){
    // The sheet is rebuilt from empty on each render, with layout suspended while its controls are
    // added.
    if(page<0)return;scroll.AutoScrollPosition=Point.Empty;sheet.SuspendLayout();ClearControls(sheet);sheet.Top=32;sheet.Width=contentWidth;
    for(int n=0;n<links.Length;n++)if(links[n]!=null){links[n].BackColor=n==page?Color.FromArgb(229,229,229):Canvas;links[n].Invalidate();}
        // The family page shows the familySafety address in the qualemex mode, matching the
        // address-bar handler.
        address.Text="edge://settings/"+(qualemexPages!=null&&Paths[page]=="family"?"familySafety":Paths[page]);
    back.Enabled=cursor>0;forward.Enabled=cursor+1<history.Count;
    if(qualemexPages!=null)RenderQualemexPage();else if(page==0)Profile();else if(page==1)Privacy();else if(page==3)Startup();else OtherSettings();
    // The sheet height is the lowest child bottom plus 32, or 32 when the page added no controls.
    sheet.Height=sheet.Controls.Cast<Control>().Select(c=>c.Bottom).DefaultIfEmpty(0).Max()+32;
    sheet.ResumeLayout();scroll.AutoScrollMinSize=new Size(0,sheet.Height+32);
  }
  /// <summary>
  /// A saved value wins. Otherwise the criterion whose key, or label when the key is null, equals
  /// key supplies its initial value, and fallback is used when there is no such criterion or it has
  /// no initial value.
  /// </summary>
  string Preference(string key,string fallback){string saved;if(settings.TryGetValue(key,out saved))return saved;Criterion match=criteria.FirstOrDefault(s=>(s.key??s.label)==key);return match==null?fallback:(match.initial??fallback);}
  void Save(string key,string value){SaveChanges(new Dictionary<string,string>{{key,value}});}
  /// <summary>
  /// Merges changes and rewrites the whole settings file. In reference or qualemex mode it also
  /// writes the values file, with one entry per criterion in criteria order and an empty string for
  /// keys never saved.
  /// </summary>
  void SaveChanges(IDictionary<string,string> changes){foreach(KeyValuePair<string,string> change in changes)settings[change.Key]=change.Value;File.WriteAllText(SettingsFile,json.Serialize(settings),Encoding.UTF8);if(!reference&&qualemexPages==null)return;string[] values=criteria.Select(c=>settings.ContainsKey(c.key??c.label)?settings[c.key??c.label]:"").ToArray();File.WriteAllText(Path.Combine(directory,"设置.json"),json.Serialize(values),Encoding.UTF8);}
}
