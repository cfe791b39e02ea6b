/*
 * Imitates the Windows 10 Settings app inside a WinForms window: it builds the main launcher grid,
 * the 更新和安全 page with its sidebar and search, that page's update landing content, and the Windows
 * 安全中心 launcher, all painted by hand into panels. Static tables hold the option lists, names,
 * colors and icons these pages show, and update-page values are read and persisted through Setting
 * and Set under one key. Icons come from an embedded 64-pixel sprite sheet loaded once for the
 * type; when it is absent, every painter falls back to Segoe MDL2 Assets glyphs. Navigation always
 * clears a view panel and rebuilds it: tiles and sidebar rows hand off to small helper objects,
 * and the back button and 主页 row rebuild the launcher.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Windows.Forms;

using Application = System.Windows.Forms.Application;
using Array = System.Array;
using Button = System.Windows.Forms.Button;
using CheckBox = System.Windows.Forms.CheckBox;
using ComboBox = System.Windows.Forms.ComboBox;
using Control = System.Windows.Forms.Control;
using Directory = System.IO.Directory;
using File = System.IO.File;
using ListView = System.Windows.Forms.ListView;
using Panel = System.Windows.Forms.Panel;
using Path = System.IO.Path;
using Stream = System.IO.Stream;
using TextBox = System.Windows.Forms.TextBox;
using UserControl = System.Windows.Forms.UserControl;

internal sealed partial class WindowsTaskWindow : Form
{
    /// <summary>
    /// Window title for the launcher in its original mode and for the update page.
    /// </summary>
    internal const string QualemexSettingsTitle = "Windows 10 设置     ***注意：本程序为1909版本的Windows 10虚拟程序，所有设置的更改不会影响操作系统的设置***";
    /// <summary>
    /// Key under which 上次检查, 开始时间 and 结束时间 are stored via Setting and Set.
    /// </summary>
    private const string UpdateSettings = "practice-update";
    private const string GlobalNotifications = "获取来自应用和其他发送者的通知";
    private const string SenderNotifications = "设置的通知";
    private const string HideNotice = "在锁屏界面显示通知时隐藏通知内容";
    private const string NoticeCount = "可在操作中心看到的通知数";
    private const string StorageConfiguration = "配置存储感知或立即运行";
    private const string TemporaryFileCleanup = "删除我的应用未在使用的临时文件";
    private const string HandoutPrinter = "讲义打印机";
    private const string ManualPrinterSetup = "通过手动设置添加本地或网络打印机";
    private const string DialWizardTitle = "设置连接或网络";
    private const string DialInternet = "连接到 Internet";
    private const string DialBroadband = "宽带(PPPoE)(R)";
    private const string DialShowOptions = "显示此计算机设置使用的连接选项";
    private const string StartFoldersTitle = "选择哪些文件夹显示在“开始”菜单上";

    /// <summary>
    /// This order fixes the sidebar row order, the matching glyph and sprite index of each row, the
    /// search match order, and the fallback section, which is the first entry.
    /// </summary>
    private static readonly string[] QualemexUpdateSections = {
        "Windows 更新", "传递优化", "Windows 预览体验计划", "恢复", "激活", "查找我的设备",
        "开发者选项", "Windows 安全中心", "备份", "疑难解答"
    };
    private const string BackgroundImageKey = "practiceBackgroundImage";
    private const string AudioHardware = "High Definition Audio Device";
    private const string Speaker = "扬声器(High Definition Audio Device)";
    private const string Microphone = "Microphone(High Definition Audio Device)";
    private const string NoAudioDevice = "无法找到输出设备";
    private const string AppSoundTitle = "应用音量和设备首选项";
    private const string DefaultSimulatedComputerName = "DESKTOP-T8QB99Q";
    private const string SharingScope = "我可以从以下项目共享或接收";
    private const string MainlandRegionFormat = "中文（简体，中国）";
    private const string RecommendedRegionFormat = "推荐[中文（简体，中国）]";
    private const string QualemexSecurityEnvironment = "qualemexSecurity";
    private const string ProtectedFolder = "受保护的文件夹";
    private const string ControlledAccess = "受控文件夹访问";
    private static readonly Color WindowsBlue = Color.FromArgb(0, 120, 215);
    /// <summary>
    /// Built once for the type; null when the resource is missing, which makes
    /// DrawQualemexSettingsSymbol return false so callers draw font glyphs instead.
    /// </summary>
    private static readonly Bitmap QualemexSettingsSymbols = LoadQualemexSettingsSymbols();
    private readonly Question question;
    private readonly string workspace;
    private readonly JavaScriptSerializer json;
    private readonly string[] values;
    private bool dirty;
    private readonly string exercisePage;
    private readonly string exerciseGroup;
    private readonly Dictionary<string, string> practiceSettings;
    /// <summary>
    /// Rows are grouped by top-level page; 系统, 设备 and 个性化 have no rows.
    /// </summary>
    private static readonly Dictionary<string, string[][]> Pages = new Dictionary<string, string[][]> {
        { "系统", new string[0][] }, { "设备", new string[0][] }, { "个性化", new string[0][] },
        { "时间和语言", new[] {
            new[] { "日期和时间", "时区", "(UTC+08:00) 北京，重庆，香港特别行政区，乌鲁木齐", "(UTC+09:00) 大阪，札幌，东京", "(UTC) 协调世界时", "(UTC-05:00) 东部时间(美国和加拿大)" },
            new[] { "区域", "国家或地区", "中国", "日本", "美国", "新加坡" },
            new[] { "语言", "Windows 显示语言", "中文(中华人民共和国)", "English (United States)" },
            new[] { "语音", "语音", "Microsoft Huihui", "Microsoft Yaoyao", "Microsoft Kangkang" } } },
        { "更新和安全", new[] {
            new[] { "Windows 更新", "暂停更新", "不暂停", "暂停 7 天", "暂停 35 天" },
            new[] { "传递优化", "允许从其他电脑下载", "关", "我本地网络上的电脑", "我本地网络上的电脑和 Internet 上的电脑" },
            new[] { "Windows 安全中心", "Windows 安全中心" },
            new[] { "备份", "自动备份我的文件", "关", "开" },
            new[] { "疑难解答", "建议的疑难解答", "在运行疑难解答之前询问我", "自动运行疑难解答，然后通知我", "不运行任何疑难解答" },
            new[] { "恢复", "重置此电脑", "保留我的文件", "删除所有内容" },
            new[] { "查找我的设备", "查找我的设备", "关", "开" },
            new[] { "开发者选项", "使用开发人员功能", "Microsoft Store 应用", "旁加载应用", "开发人员模式" } } }
    };
    /// <summary>
    /// AccentNames and AccentValues are index-aligned, 12 entries each, so a name and its color
    /// share one index.
    /// </summary>
    private static readonly string[] AccentNames = {"紫色", "粉红色", "橙色", "青色", "红色", "琥珀色", "橄榄绿", "石板灰", "天蓝色", "蓝绿色", "绿色", "浅绿色"};
    private static readonly int[] AccentValues = {0xD896FF, 0xD796FC, 0xB77B69, 0xCE8082, 0x1234E7, 0x28B4EA, 0x4CC289, 0x718170, 0xEC6C1B, 0xF17C03, 0xB5B311, 0xf88a48};
    private static readonly string[] DisplayResolutions = {
        "640 × 480（标准）","800 × 600（标准）","1024 × 768（标准）","1024 × 768（标准）",
        "1280 × 720（标准）","1280 × 800（标准）","1280 × 960（标准）","1280 × 1024（标准）",
        "1360 × 768（标准）","1366 × 768（标准）","1600 × 900（建议）","1600 × 900（建议）",
        "1680 × 1050","1757 × 1080","1920 × 1080（建议）","1920 × 1080（建议）",
        "2480 × 1748","2560 × 1600（标准）","2560 × 1600（建议）","3012 × 1920",
        "3264 × 2176","3360 × 2100","3840 × 2160（建议）","3840 × 2160（建议）","4096 × 2160（标准）"
    };
    public Action<Form> OpenIPv4Properties;
    internal static readonly string DeviceSettingsTitle = "程序";
    /// <summary>
    /// Read from the manifest resource on first use of Value; a missing resource or a load error
    /// yields null, and the error is only traced, so callers must accept a null icon.
    /// </summary>
    private static readonly Lazy<Icon> DeviceSettingsIcon = new Lazy<Icon>(() =>
    {
        const string name = "DeviceSettingsPSS.ico";
        try
        {
            using (Stream stream = typeof(WindowsTaskWindow).Assembly.GetManifestResourceStream(name))
            {
                // The Icon is built while the stream is open; the using block disposes the stream
                // right after.
                return stream == null ? null : new Icon(stream);
            }
        }
        catch (Exception failure)
        {
            System.Diagnostics.Trace.TraceError("设置 - 设备图标加载失败：" + failure.Message);
            return null;
        }
    });
    // One glyph per security area, in the order 病毒和威胁防护 … 家庭选项.
    private static readonly string[] SecurityAreaGlyphs = { "\uEA18", "\uE77B", "\uE701", "\uE737", "\uE770", "\uE95E", "\uE716" };
    private static readonly string[] PrinterPortCaptions = { "LPT1: (打印机端口)", "LPT2: (打印机端口)", "LPT3: (打印机端口)", "COM1: (串行端口)", "COM2: (串行端口)", "COM3: (串行端口)", "COM4: (串行端口)", "FILE: (打印到文件)", "PORTPROMPT: (本地端口)" };
    /// <summary>
    /// Driver model names grouped by manufacturer.
    /// </summary>
    private static readonly Dictionary<string, string[]> PrinterModels = new Dictionary<string, string[]> {
        { "Generic", new[] { "Generic / Text Only", "Generic IBM Graphics 9pin", "Generic IBM Graphics 9pin wide", "MS Publisher Color Printer", "MS Publisher Imagesetter" } },
        { "Microsoft", new[] { "Microsoft IPP Class Driver", "Microsoft MS-XPS Class Driver 2", "Microsoft OpenXPS Class Driver", "Microsoft PCL6 Class Driver", "Microsoft Print To PDF", "Microsoft PS Class Driver", "Microsoft XPS Document Writer v4" } },
        { "ThinPrint", new[] { "TP Output Gateway", "TP Output Gateway PS" } },
        { "Canon", new[] { "Canon Generic Plus PCL6", "Canon Generic Plus PS3", "Canon Generic Plus UFR II" } }
    };
    /// <summary>
    /// Maps stored VPN setting keys to the labels shown for them.
    /// </summary>
    private static readonly Dictionary<string, string> LegacyVpnLabels = new Dictionary<string, string> {
        { "vpnProvider", "VPN 提供商" }, { "vpnName", "连接名称" }, { "vpnHost", "服务器名称或地址" }, { "vpnType", "VPN 类型" }, { "vpnKey", "预共享秘钥" },
        { "vpnLogin", "登录信息的类型" }, { "vpnUser", "用户名" }, { "vpnPass", "密码" }, { "vpnRemember", "记住我的登录信息" },
        { "vpnMeter", "允许通过按流量计费的网络进行 VPN 连接" }, { "vpnRoam", "允许漫游时进行 VPN 连接" }
    };
    /// <summary>
    /// BackgroundPresets and BackgroundArtwork are index-aligned, 10 entries each.
    /// </summary>
    private static readonly string[] BackgroundPresets = {"knight.png","hulk.png","formula1.png","truck.png","forest.png","earth.jpg","titan.png","earth-ie.png","qualemex.jpg","default.jpg"};
    private static readonly string[] BackgroundArtwork = {"Crimson Knight.jpg","Hulk.jpg","Formula 1 Car.jpg","Truck.jpg","Tree.jpg","Earth.jpg","Titan.jpg","Earth.jpg","Welcome to \"The Windows 10 Simulated Operation Environment\".png","Windows 10 Simulated Operation Environment.png"};
    /// <summary>
    /// BackgroundColorNames and BackgroundColorValues are index-aligned, 24 entries each.
    /// </summary>
    private static readonly string[] BackgroundColorNames = {"橙色", "红色", "砖红色", "玫红色", "洋红色", "紫红色", "紫色", "薰衣草紫", "绿色", "深绿色", "青绿色", "钢蓝色", "蓝色", "靛蓝色", "淡紫色", "紫罗兰色", "蓝绿色", "墨绿色", "橄榄灰", "卡其色", "深灰色", "石板灰", "铁灰色", "藏蓝色"};
    private static readonly int[] BackgroundColorValues = {0xFF8C00, 0xE81123, 0xD13438, 0xC30052, 0xBF0077, 0x9A0089, 0x881798, 0x744DA9, 0x10893E, 0x107C10, 0x018574, 0x2D7D9A, 0x0063B1, 0x6B69D6, 0x8E8CD8, 0x8764B8, 0x038387, 0x486860, 0x525E54, 0x7E735F, 0x4C4A48, 0x515C6B, 0x4A5459, 0x1F3B66};
    private static readonly string[] QualemexTimeZones = {
        "(UTC-08:00) 太平洋时间(美国和加拿大)", "(UTC-05:00) 东部时间(美国和加拿大)", "(UTC) 协调世界时", "(UTC+00:00) 都柏林，爱丁堡，里斯本，伦敦",
        "(UTC+01:00) 阿姆斯特丹，柏林，伯尔尼，罗马，斯德哥尔摩，维也纳", "(UTC+03:00) 莫斯科，圣彼得堡", "(UTC+05:30) 钦奈，加尔各答，孟买，新德里", "(UTC+07:00) 曼谷，河内，雅加达",
        "(UTC+08:00) 北京，重庆，香港特别行政区，乌鲁木齐", "(UTC+08:00) 台北", "(UTC+08:00) 吉隆坡，新加坡", "(UTC+09:00) 大阪，札幌，东京",
        "(UTC+09:00) 首尔", "(UTC+10:00) 堪培拉，墨尔本，悉尼", "(UTC+12:00) 奥克兰，惠灵顿"
    };
    private static readonly string[] ThemeNames = {"Windows 10", "Windows 10 灰", "世界", "大地", "鲜花", "光之美", "海湾", "日落大道", "东方", "万威系统"};
    private static readonly string[] DesktopIconNames = {"此电脑", "用户的文件", "网络", "回收站(满)", "回收站(空)"};
    private static readonly string[] DesktopIconGlyphs = {"\uE977", "\uE8B7", "\uE968", "\uE74D", "\uE894", "\uE80F", "\uE774", "\uE753"};
    /// <summary>
    /// Maps a Windows time-zone ID to an index in QualemexTimeZones; for example "China Standard
    /// Time" gives 8, which is "(UTC+08:00) 北京，重庆，香港特别行政区，乌鲁木齐". Both tables have 15 entries.
    /// </summary>
    private static readonly Dictionary<string, int> QualemexGradedTimeZones = new Dictionary<string, int> {
        { "Pacific Standard Time", 0 }, { "Eastern Standard Time", 1 }, { "UTC", 2 }, { "GMT Standard Time", 3 }, { "W. Europe Standard Time", 4 },
        { "Russian Standard Time", 5 }, { "India Standard Time", 6 }, { "SE Asia Standard Time", 7 }, { "China Standard Time", 8 }, { "Taipei Standard Time", 9 },
        { "Singapore Standard Time", 10 }, { "Tokyo Standard Time", 11 }, { "Korea Standard Time", 12 }, { "AUS Eastern Standard Time", 13 }, { "New Zealand Standard Time", 14 }
    };
    private static readonly string[] FirewallProfiles = {"域网络", "专用网络", "公用网络"};
    private static readonly string[] ProtectionSwitches = {"实时保护", "基于云的提供商保护", "自动提交样本"};
    private Button securityBack;
    private FlowLayoutPanel securityNavigation;
    private Panel securityHelp;
    private string securitySection;
    private Action securityReturn;
    /// <summary>
    /// Raw uxtheme entry point; call it only through the SetWindowTheme wrapper below.
    /// </summary>
    [DllImport("uxtheme.dll", EntryPoint = "SetWindowTheme", CharSet = CharSet.Unicode)]
    private static extern int SetWindowThemeNative(IntPtr window, string application, string classes);

    /// <summary>
    /// Returns 0 instead of throwing when the library or entry point is missing, so the search
    /// boxes can call it from HandleCreated without guarding.
    /// </summary>
    private static int SetWindowTheme(IntPtr window, string application, string classes) {
        // uxtheme is missing outside Windows (Mono), where the control keeps its own look.
        try { return SetWindowThemeNative(window, application, classes); }
        catch (DllNotFoundException) { return 0; }
        catch (EntryPointNotFoundException) { return 0; }
    }

    /// <summary>
    /// The image is copied into a new Bitmap because Image.FromStream needs its stream for the
    /// image's lifetime, and this stream is disposed when the using block ends. Returns null when
    /// the resource is absent.
    /// </summary>
    private static Bitmap LoadQualemexSettingsSymbols() {
        using (Stream stream = typeof(WindowsTaskWindow).Assembly.GetManifestResourceStream("QualemexSettingsSymbols.png")) {
            if (stream == null) return null;
            using (Image loaded = Image.FromStream(stream)) return new Bitmap(loaded);
        }
    }

    /// <summary>
    /// The sheet is a grid 13 cells wide with 64×64 cells: column is symbol % 13 and row is symbol
    /// / 13. For example, 65 maps to (0, 320) and 25 to (768, 64). The cell is scaled into bounds.
    /// Returns false for a negative symbol or a missing sheet so the caller can draw its fallback.
    /// </summary>
    private static bool DrawQualemexSettingsSymbol(Graphics graphics, int symbol, Rectangle bounds) {
        if (symbol < 0 || QualemexSettingsSymbols == null) return false;
        var source = new Rectangle(symbol % 13 * 64, symbol / 13 * 64, 64, 64);
        graphics.DrawImage(QualemexSettingsSymbols, bounds, source, GraphicsUnit.Pixel);
        return true;
    }

    /// <summary>
    /// Adds a 48×32 button at the header's top-left, tinted to the header's color, and paints a
    /// chevron with a shaft as the arrow; the "设置" caption sits beside it at x 55.
    /// </summary>
    private void AddQualemexSettingsBack(Control header, string accessibleName, Action back) {
        Button button = ButtonAt(header, "", new Rectangle(0, 0, 48, 32), header.BackColor, Color.Black, back);
        button.AccessibleName = accessibleName;
        button.Paint += (sender, e) => {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var arrow = new Pen(Color.FromArgb(32, 32, 32), 1.2f)) {
                e.Graphics.DrawLines(arrow, new[] { new Point(20, 8), new Point(14, 13), new Point(20, 18) });
                e.Graphics.DrawLine(arrow, 14, 13, 26, 13);
            }
        };
        TextAt(header, "设置", 55, 5);
    }

    /// <summary>
    /// Clear runs first so the launcher replaces whatever the view showed. original picks the long
    /// notice title; returning from a subpage passes false and gets the shorter title.
    /// </summary>
    private void ShowQualemexSettingsLauncher(Panel view, bool original = true)
    {
        Clear(view);
        Text = original ? QualemexSettingsTitle : "Windows 10 设置 · 模拟操作环境";
        var body = new Panel{Dock = DockStyle.Fill, AutoScroll = true};
        view.Controls.Add(body);
        TextAt(body, "设置", 14, 12);
        var hub = new Panel{Size = new Size(1006, 600)};
        body.Controls.Add(hub);
        // Centers a 1080-wide layout with a minimum left margin of 155. A width of 1500 gives
        // (1500-1080)/2 = 210; a width of 1200 gives 60, which is raised to 155. AutoScrollMinSize
        // then makes narrow windows scroll horizontally.
        Action center = delegate {
            int left = Math.Max(155, (body.ClientSize.Width - 1080) / 2);
            hub.Location = new Point(left, 56);
            body.AutoScrollMinSize = new Size(left * 2 + 1080, 750);
        };
        body.Resize += delegate { center(); };
        // Resize only fires later, so this call places the hub for the first layout.
        center();
        var title = new Label{Text = "Windows 设置", Font = new Font("Microsoft YaHei UI", 20F), AutoSize = true, Top = 54};
        hub.Controls.Add(title);
        // AutoSize has set the width once the label is added, so it can be centered in the hub
        // here.
        title.Left = (hub.Width - title.Width) / 2;
        var searchBox = new Panel{Bounds = new Rectangle(329, 119, 339, 32), BackColor = Color.White};
        searchBox.Paint += (sender, e) => e.Graphics.DrawRectangle(Pens.DimGray, 0, 0, searchBox.Width - 1, searchBox.Height - 1);
        var search = new TextBox{AccessibleName = "查找设置", BorderStyle = BorderStyle.None, Bounds = new Rectangle(9, 8, 294, 20)};
        // Applied on every handle creation, because a recreated handle loses the theme setting.
        search.HandleCreated += delegate { SetWindowTheme(search.Handle, "", ""); };
        // Return is swallowed; this search box has no find action.
        search.KeyDown += (sender,e)=>{ if(e.KeyCode==Keys.Return) e.SuppressKeyPress=true; };
        var magnifier = new Label{Text = "\uE721", Font = new Font("Segoe MDL2 Assets", 11F), ForeColor = Color.FromArgb(170,170,170), Bounds = new Rectangle(313,8,23,20)};
        searchBox.Controls.Add(search); searchBox.Controls.Add(magnifier); hub.Controls.Add(searchBox);
        // names and details are index-aligned, 14 entries each.
        string[] names = {"系统","设备","手机","网络和Internet","个性化","应用","帐户","时间和语言","游戏","轻松使用","搜索","Cortana","隐私","更新和安全"};
        string[] details = {"显示、声音、通知、电源","蓝牙、打印机、鼠标","连接 Android 设备和 iPhone","WLAN、飞行模式、VPN","背景、锁屏、颜色","卸载、默认应用、可选功能","你的帐户、电子邮件、同步设置、工作、家庭","语音、区域、日期","游戏栏、截屏、直播、游戏模式","讲述人、放大镜、高对比度","查找我的文件、权限","Cortana 语言、权限、通知","位置、相机、麦克风","Windows 更新、恢复、备份"};
        for (int index = 0; index < names.Length; index++)
        {
            // route differs from name only for 网络和Internet, which gains a space; route becomes the
            // tile's accessible name and the value passed on when the tile opens.
            string name = names[index], route = name == "网络和Internet" ? "网络和 Internet" : name, detail = details[index];
            // Tiles use sprite cells 65 to 78, one per index.
            int symbol = 65 + index;
            // Four tiles per row, with a 251-pixel column pitch and 98-pixel rows from y 207; for
            // example, index 13 (更新和安全) lands at (251, 501). Each click opens through its own
            // SettingsLauncherTile, which carries this window, the view and the original flag.
            Button tile = ButtonAt(hub, "", new Rectangle(index % 4 * 251, 207 + (index / 4) * 98, 250, 85), Color.White, Color.Black, new SettingsLauncherTile { launcher = new SettingsLauncherPage { owner = this, view = view, original = original }, name = name, route = route }.Open);
            tile.AccessibleName = route; tile.FlatAppearance.MouseOverBackColor = Color.White;
            // When the sprite draws, the text starts at x 92; in the glyph fallback it starts at x
            // 90 and the detail line sits at y 48.
            tile.Paint += (sender,e)=>{ e.Graphics.SmoothingMode=SmoothingMode.AntiAlias;
              if(DrawQualemexSettingsSymbol(e.Graphics, symbol, new Rectangle(25,22,40,40))) { using(Font f=new Font("Microsoft YaHei UI",12F)) TextRenderer.DrawText(e.Graphics,name,f,new Point(92,22),Color.Black);using(Font f=new Font("Microsoft YaHei UI",9F)) TextRenderer.DrawText(e.Graphics,detail,f,new Point(92,47),ColorTranslator.FromHtml("#444444"));return;}
              using(Font icon=new Font("Segoe MDL2 Assets",24F)) TextRenderer.DrawText(e.Graphics,"\uE9F9",icon,new Point(23,18),Color.Black);
              using(Font f=new Font("Microsoft YaHei UI",12F)) TextRenderer.DrawText(e.Graphics,name,f,new Point(90,22),Color.Black);
              using(Font f=new Font("Microsoft YaHei UI",9F)) TextRenderer.DrawText(e.Graphics,detail,f,new Point(90,48),ColorTranslator.FromHtml("#444444"));}; 
            // Hover color is handled here; MouseOverBackColor stays white so the flat style does
            // not override it.
            tile.MouseEnter += delegate { tile.BackColor = ColorTranslator.FromHtml("#F4F4F4"); }; tile.MouseLeave += delegate { tile.BackColor = Color.White; };
        }
    }

    private void ShowQualemexUpdateLauncher(Panel view, string initial)
    {
        Clear(view);
        Text = QualemexSettingsTitle;
        var sidebar = new Panel{Name="qualemex-update-sidebar", Dock=DockStyle.Left, Width=324, BackColor=ColorTranslator.FromHtml("#E6E6E6"), AutoScroll=true};
        var content = new Panel{Name="qualemex-update-content", Dock=DockStyle.Fill, BackColor=Color.White, AutoScroll=true};
        // content is added before sidebar, so the Fill panel is docked last and takes only the
        // space beside the Left-docked sidebar.
        view.Controls.Add(content); view.Controls.Add(sidebar);
        AddQualemexSettingsBack(sidebar, "返回设置", delegate { ShowQualemexSettingsLauncher(view, false); });
        QualemexLauncherRow(sidebar, "主页", null, "\uE80F", new Rectangle(0,49,322,43), sidebar.BackColor, Color.Black, delegate { ShowQualemexSettingsLauncher(view, false); });
        // selected is a one-element array so the closure can update it. navigate falls back to the
        // first section for null or unknown keys, highlights only the matching row, then renders
        // the section through a new UpdateLauncherNavigation. It reads rows, so it must not run
        // before the loop below fills them.
        Button[] rows=new Button[QualemexUpdateSections.Length]; string[] selected=new string[]{null}; Action<string> navigate=delegate(string target) {
            string key=target; if(target==null || Array.IndexOf(QualemexUpdateSections,key)<0) key=QualemexUpdateSections[0];
            selected[0]=key;
            for(int j=0;j<rows.Length;j++){ bool current=QualemexUpdateSections[j]==key; rows[j].BackColor=current?ColorTranslator.FromHtml("#CCCCCC"):Color.FromArgb(230,230,230); rows[j].FlatAppearance.MouseOverBackColor=current?ColorTranslator.FromHtml("#CCCCCC"):Color.FromArgb(220,220,220);} new UpdateLauncherNavigation{sidebar=sidebar,page=content,rows=rows,owner=this,view=view}.ShowSection(key);};
        // Search opens the first section, in QualemexUpdateSections order, whose name contains the
        // query.
        AddQualemexLauncherSearch(sidebar, new Rectangle(16,103,290,31), QualemexUpdateSections, navigate);
        var heading=new Label{Text="更新和安全", Font=new Font(Font,FontStyle.Bold), AutoSize=true, Location=new Point(15,156)}; sidebar.Controls.Add(heading);
        string[] glyphs={"\uE895","\uE896","\uEA18","\uE74E","\uE90F","\uE777","\uE8D7","\uE707","\uE943","\uE7BE"};
        for(int i=0;i<QualemexUpdateSections.Length;i++){ string name=QualemexUpdateSections[i];
        // Rows are 46 pixels high on a 47-pixel pitch from y 201, and row i uses sprite cell i.
        // name is a fresh local each iteration, so each delegate keeps its own section.
        rows[i]=QualemexLauncherRow(sidebar,name,null,glyphs[i],new Rectangle(0,201+i*47,322,46),sidebar.BackColor,Color.Black,delegate { navigate(name); }, i);}
        // A null initial lands on Windows 更新.
        navigate(initial);
    }

    /// <summary>
    /// On the first visit, the current time becomes the stored last-check value; later visits show
    /// the stored value. The 检查更新 button only updates the label and never writes the setting back.
    /// </summary>
    private void ShowQualemexUpdateLanding(Panel page)
    {
        string last = Setting(UpdateSettings, "上次检查", "");
        if (last.Length == 0) { last = DateTime.Now.ToString("yyyy年MM月dd日，HH:mm", CultureInfo.InvariantCulture); Set(UpdateSettings, "上次检查", last); }
        Label checkedAt = ShowQualemexUpdateStatus(page, last);
        QualemexSideButton(page, "检查更新", 163, 92).Click += delegate { checkedAt.Text = "上次检查时间:" + DateTime.Now.ToString("yyyy年MM月dd日，HH:mm", CultureInfo.InvariantCulture); };
        // The usage-hours detail shows the stored start and end times, which default to 08:00 and
        // 17:00 and so read "上午 8:00 - 下午 5:00".
        string[] options={"暂停更新 7 天","更改使用时段","查看更新历史记录","高级选项"},details={"获取最新更新后再次暂停","当前为 "+QualemexUpdateTime("开始时间","08:00")+" - "+QualemexUpdateTime("结束时间","17:00"),"查看安装在你设备上的更新","其他更新控制和设置"},glyphs={"\uE769","\uE823","\uE81C","\uE895"};
        for(int i=0;i<options.Length;i++){ string option=options[i]; QualemexLauncherRow(page,option,details[i],glyphs[i],new Rectangle(22,211+i*60,314,58),Color.White,Color.Black, delegate { }); }
        var links=new Panel{Location=new Point(750,76),Size=new Size(220,385),BackColor=Color.White};page.Controls.Add(links);
        // tops gives each topic's y, and each topic's link sits 25 pixels below it. The extra OS
        // link at 151 fills the gap between the 相关链接 link at 119 and the 有疑问 topic at 227.
        string[] topics={"想要关注最新的更新动态？","相关链接","有疑问？","让 Windows 变得更好"},actions={"了解更多信息","检查存储","获取帮助","提供反馈"}; int[] tops={0,94,227,321};
        for(int i=0;i<topics.Length;i++){ TextAt(links,topics[i],0,tops[i]); AddQualemexInfoLink(links,actions[i],tops[i]+25);}AddQualemexInfoLink(links,"OS 内部版本信息",151);
    }

    /// <summary>
    /// Converts a stored "HH:mm" value to a 12-hour form with a 上午 or 下午 prefix: 13:30 becomes "下午
    /// 1:30" and 00:15 becomes "上午 12:15". A value that does not parse returns initial unchanged,
    /// such as "08:00".
    /// </summary>
    private string QualemexUpdateTime(string key, string initial)
    {
        DateTime time;
        if (!DateTime.TryParseExact(Setting(UpdateSettings, key, initial), "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out time)) return initial;
        return (time.Hour < 12 ? "上午 " : "下午 ") + time.ToString("h:mm", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Draws sprite cell 25 as the status icon, or the glyph if the sheet is missing, and returns
    /// the last-check label so the caller can rewrite its text.
    /// </summary>
    private Label ShowQualemexUpdateStatus(Panel page, string last)
    {
        var box = new Panel{Bounds=new Rectangle(12,73,64,55)};page.Controls.Add(box);
        box.Paint += (sender, e) => {
            if (DrawQualemexSettingsSymbol(e.Graphics, 25, new Rectangle(3,0,55,55))) return;
            using(var icon=new Font("Segoe MDL2 Assets",26F)) TextRenderer.DrawText(e.Graphics,"\uE895",icon,new Point(6,5),Color.Black);
        };
        var title=new Label{Text="你使用的是最新版本",Font=new Font(Font.FontFamily,14F),AutoSize=true,Location=new Point(78,76)};page.Controls.Add(title);
        return TextAt(page,"上次检查时间:"+last,78,107);
    }

    /// <summary>
    /// text is captured by the handler, so each link knows its own caption when clicked.
    /// </summary>
    private void AddQualemexInfoLink(Panel panel, string text, int y) {
        var link=new LinkLabel{Text=text,AutoSize=true,Location=new Point(0,y),LinkBehavior=LinkBehavior.HoverUnderline};
        link.LinkClicked += delegate {
            // "获取帮助" shows the support message, and every other link the simulated-link notice.
            if (text == "获取帮助") MessageBox.Show(this, "万威练习环境不会连接 Microsoft 支持。", DeviceSettingsTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            else new SimulatedLinkNotice { owner = this, text = text }.ShowNotice(null, null);
        };
        panel.Controls.Add(link);
    }

    /// <summary>
    /// The open button and every area row each get their own SecurityCenterLink over the same view.
    /// Rows use sprite cells 18 to 24, and the names order must match SecurityAreaGlyphs.
    /// </summary>
    private void ShowQualemexProtectionLauncher(Panel page, Panel view)
    {
        TextAt(page,"Windows 安全中心是查看和管理设备安全性和运行状态的页面。",20,83);
        Button open=ButtonAt(page,"打开 Windows 安全中心",new Rectangle(20,110,170,31),ColorTranslator.FromHtml("#CCCCCC"),Color.Black, new SecurityCenterLink { owner = this, view = view }.OpenHome); open.Font=new Font(Font.FontFamily,9F); open.Padding=new Padding(4,0,0,0);
        var zoneHeading=new Label{Text="保护区域",AutoSize=true,Font=new Font(Font.FontFamily,14F),Location=new Point(20,171)};page.Controls.Add(zoneHeading);
        string[] names={"病毒和威胁防护","帐户保护","防火墙和网络保护","应用和浏览器控制","设备安全性","设备性能和运行状况","家庭选项"};
        string[] details={"建议执行操作。","建议执行操作。","不需要执行操作。","建议执行操作。","不需要执行操作。","设备的运行状况报告。","管理你的家人使用设备的方式。"};
        for(int i=0;i<names.Length;i++){ string item=names[i];QualemexLauncherRow(page,item,details[i],SecurityAreaGlyphs[i],new Rectangle(24,210+i*60,500,57),Color.White,Color.Black, new SecurityAreaLink { securityCenter = new SecurityCenterLink { owner = this, view = view }, name = item }.Open,18+i);}
    }

    /// <summary>
    /// find opens the first option that contains the query under a case-insensitive current-culture
    /// match; with an empty query, IndexOf returns 0, so the first option opens. If nothing
    /// matches, a message box is shown instead. Both Enter and the glass button run find.
    /// </summary>
    private void AddQualemexLauncherSearch(Panel parent, Rectangle bounds, string[] options, Action<string> open)
    {
        var box=new Panel{Bounds=bounds,BorderStyle=BorderStyle.FixedSingle,BackColor=Color.White}; parent.Controls.Add(box);
        // The text box is centered vertically by font height and leaves 39 pixels on the right for
        // the glass button.
        var query=new TextBox{AccessibleName="查找设置",AutoCompleteMode=AutoCompleteMode.SuggestAppend,AutoCompleteSource=AutoCompleteSource.CustomSource,BorderStyle=BorderStyle.None,Bounds=new Rectangle(7,(bounds.Height-Font.Height)/2-1,bounds.Width-39,Font.Height)}; query.AutoCompleteCustomSource.AddRange(options);
        query.HandleCreated += delegate { SetWindowTheme(query.Handle, "", ""); };
        Action find = delegate {
            foreach(string option in options) if(option.IndexOf(query.Text,StringComparison.CurrentCultureIgnoreCase)>=0){open(option);return;}
            MessageBox.Show(this,"找不到“"+query.Text+"”。请尝试另一个设置。",DeviceSettingsTitle,MessageBoxButtons.OK,MessageBoxIcon.Information);
        };
        query.KeyDown += delegate(object source,KeyEventArgs e){if(e.KeyCode==Keys.Return){e.SuppressKeyPress=true;find();}};
        box.Controls.Add(query);
        // BringToFront keeps the button above the text box inside the bordered panel.
        Button glass=ButtonAt(box,"\uE721",new Rectangle(bounds.Width-31,1,28,bounds.Height-4),Color.White,Color.Gray, find);glass.Font=new Font("Segoe MDL2 Assets",8F);glass.Padding=Padding.Empty;glass.AccessibleName="搜索设置";glass.BringToFront();
    }

    /// <summary>
    /// Passes backColor as both button colors, so the row's own painting supplies all visible
    /// content. When symbol is at least 0 and the sprite draws, the row uses a 30×30 sprite with
    /// ellipsized text, and cell 58 gets its own offsets. Otherwise a 16-point glyph is drawn at
    /// (14, 12). Without a detail line, the title sits at y 18; with one, the title moves to y 9
    /// and the detail goes at y 31.
    /// </summary>
    private Button QualemexLauncherRow(Panel parent, string title, string detail, string glyph, Rectangle bounds, Color backColor, Color iconColor, Action action, int symbol = -1)
    {
        Button row=ButtonAt(parent,"",bounds,backColor, backColor, action);row.AccessibleName=title;row.FlatAppearance.MouseOverBackColor=Color.FromArgb(220,220,220);
        row.Paint += delegate(object sender,PaintEventArgs e){ if(symbol >= 0){ if(DrawQualemexSettingsSymbol(e.Graphics, symbol, new Rectangle(15,15,30,30))){
              QualemexText(e.Graphics,title,new Font(Font,FontStyle.Regular),Color.Black,symbol==58?60:53,symbol==58?(detail==null?19:11):(detail==null?18:9),320,28); if(detail!=null)QualemexText(e.Graphics,detail,new Font(Font,FontStyle.Regular),Color.Gray,symbol==58?60:53,symbol==58?29:31,320,22); return;
            }}
            using(Font iconFont=new Font("Segoe MDL2 Assets",16F)) TextRenderer.DrawText(e.Graphics,glyph,iconFont,new Point(14,12),iconColor);
            using(Font titleFont=new Font(Font,FontStyle.Regular)) TextRenderer.DrawText(e.Graphics,title,titleFont,new Point(53,detail==null?18:9),Color.Black);
            if(detail!=null) using(Font detailFont=new Font(Font,FontStyle.Regular)) TextRenderer.DrawText(e.Graphics,detail,detailFont,new Point(53,31),Color.Gray);
        };
        return row;
    }

    /// <summary>
    /// EndEllipsis cuts overlong text inside the rectangle, and NoPadding drops the default side
    /// padding so x matches the glyph layout.
    /// </summary>
    private static void QualemexText(Graphics graphics, string text, Font font, Color color, int x, int y, int width, int height) {
        TextRenderer.DrawText(graphics, text, font, new Rectangle(x, y, width, height), color, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
    }
}
