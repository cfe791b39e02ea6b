/*
 * Builds the personalization settings pages: a background page with a live preview and image,
 * solid-color and slideshow modes, a lock screen page, two start menu pages and a taskbar page.
 * Values are read and written through ReadQualemexSetting and SaveQualemexSetting(s). Many
 * handlers then call a navigate callback so the page is rebuilt from the stored values instead of
 * being patched in place. In the background page, the preview's paint handler, the tiles, the
 * palette and the album share local state: the loaded wallpaper, the generated artwork and the
 * selected mode. Timers, tooltips and fonts created here are released from Disposed handlers of
 * the controls they serve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

internal sealed partial class WindowsTaskWindow : Form {
    private void ShowPracticeBackground(Panel content, bool legacy, Action<string> navigate) {
        // The mode comes from the stored "background" setting. In legacy mode it can also come
        // from the practiceSettings entry. If neither is set, it falls back to "图片".
        string selectedMode = ReadQualemexSetting("background");
        if (selectedMode == null && legacy) practiceSettings.TryGetValue("个性化/背景", out selectedMode);
        selectedMode = selectedMode ?? "图片";
        // Single throws unless exactly one "背景" page exists. The copy drops the "bgcolor" field
        // because the palette panel built below edits that key instead.
        var backgroundPage = QualemexSettings.Pages("qualemex-wallpaper").Single(item => item.title == "背景");
        var settings = new QualemexSettingPage {
            group = backgroundPage.group, title = backgroundPage.title,
            fields = backgroundPage.fields.Where(field => field.key != "bgcolor").ToArray()
        };
        // Maps each pick field to its first option, and the paint handler uses this as the default
        // fit. ToDictionary throws if two pick fields share a key.
        var defaults = settings.fields.Where(field => field.kind == "pick").ToDictionary(field => field.key, field => field.options[0]);
        Panel preview = new Panel{Bounds=new Rectangle(24,legacy ? 72 : 8,416,234),AccessibleName="模拟桌面背景预览"};
        // With no stored image, the first preset is treated as selected.
        string selectedImage = ReadQualemexSetting(BackgroundImageKey) ?? BackgroundPresets[0];
        Bitmap wallpaper = null, generated = null;
        var tiles = new List<Button>();
        // Takes ownership of the bitmap and disposes the previous wallpaper unless the same
        // instance is passed again. Clearing generated lets the paint handler draw the new
        // wallpaper. A null bitmap makes the paint handler fall back to preset artwork.
        Action<string, Bitmap> showImage = (path, bitmap) => {
            if (ReferenceEquals(wallpaper, bitmap)) return;
            if (wallpaper != null) wallpaper.Dispose();
            wallpaper=bitmap;
            generated=null;
            preview.Invalidate();
        };
        // Saving and then navigating rebuilds the page, so tile borders and the preview are
        // recomputed from the new setting.
        Action<string> choosePreset = path => {
            SaveQualemexSetting(BackgroundImageKey, path);
            navigate("背景");
        };
        preview.Disposed += (sender, arguments) => { if (generated != null) generated.Dispose(); };
        // A stored value that is not a preset name is treated as a file path. If it cannot be
        // loaded, the first preset is shown, but the stored setting is left unchanged.
        if (!Array.Exists(BackgroundPresets, delegate (string path) { return path == selectedImage; })) {
            wallpaper = LoadPracticeBackgroundImage(selectedImage);
            if (wallpaper == null) selectedImage = BackgroundPresets[0];
        }
        // The fit is resolved on every paint: stored "fit" setting, else the first pick option,
        // else "填充". The solid-color mode is checked first, then a loaded wallpaper, then
        // generated preset artwork.
        preview.Paint += delegate (object sender, PaintEventArgs e) {
            Rectangle canvas = new Rectangle(0, 0, preview.Width, preview.Height);
            string fit;
            if (!defaults.TryGetValue("fit", out fit)) fit = "填充";
            fit = ReadQualemexSetting("fit") ?? fit;
            // The color is read from settings at paint time, so the palette only needs to
            // invalidate the preview to show a new choice.
            if (selectedMode == "纯色") { using (var brush = new SolidBrush(PracticeBackgroundColor(ReadQualemexSetting("bgcolor")))) e.Graphics.FillRectangle(brush, canvas); }
            else if (wallpaper != null) PaintPracticeBackgroundImage(e.Graphics, canvas, wallpaper, fit);
            else {
                // An unknown image path maps to artwork 0 through Math.Max. The artwork is drawn
                // once and reused until showImage resets it.
                if (generated == null) using (Graphics artworkGraphics = Graphics.FromImage(generated = new Bitmap(640, 400))) PaintThemePreview(artworkGraphics, new Rectangle(0, 0, 640, 400), BackgroundArtwork[Math.Max(0, Array.IndexOf(BackgroundPresets, selectedImage))], false);
                PaintPracticeBackgroundImage(e.Graphics, canvas, generated, fit);
            }
        };
        FlowLayoutPanel choices = new FlowLayoutPanel{Width=416,AutoSize=true,WrapContents=false,FlowDirection=FlowDirection.TopDown,Margin=new Padding(0,5,0,15),AccessibleName="选择图片"};
        choices.Controls.Add(new Label{Text="选择图片",AutoSize=true,Margin=new Padding(3,0,0,6)});
        FlowLayoutPanel tilesPanel = new FlowLayoutPanel{AutoSize=true,WrapContents=false,Margin=Padding.Empty};
        // Builds one tile per preset, paired by index with BackgroundArtwork. The currently
        // selected preset gets the blue border.
        for (int index = 0; index < BackgroundPresets.Length; index++) {
            string name = BackgroundPresets[index];
            string artwork = BackgroundArtwork[index];
            Button tile = new Button{Size=new Size(76,54),Margin=new Padding(3,0,3,0),FlatStyle=FlatStyle.Flat,AccessibleName=name,Tag=name};
            tile.FlatAppearance.BorderSize=2;tile.FlatAppearance.BorderColor=name==selectedImage ? WindowsBlue : Color.Gainsboro;
            // The artwork is inset 3 pixels on each side so the 2-pixel flat border stays visible.
            tile.Paint += delegate(object sender, PaintEventArgs arguments){PaintThemePreview(arguments.Graphics,new Rectangle(3,3,tile.Width-6,tile.Height-6),artwork,false);};
            tile.Click += delegate {choosePreset(name);};
            tilesPanel.Controls.Add(tile);tiles.Add(tile);
        }
        choices.Controls.Add(tilesPanel);
        Button browse = new Button{Text="浏览",AutoSize=true,MinimumSize=new Size(85,30)};
        // The image is loaded only to check that it is readable and is disposed at once. A
        // cancelled dialog or an unreadable file returns before navigate, so nothing is saved or
        // rebuilt.
        browse.Click += delegate {
            using(var dialog=new OpenFileDialog{Filter="图像(*.jpg;*.jpeg;*.png;*.bmp;*.gif)|*.jpg;*.jpeg;*.png;*.bmp;*.gif|所有文件(*.*)|*.*",Title="浏览"}){
                if(dialog.ShowDialog(this)!=DialogResult.OK)return;
                using(Bitmap image=LoadPracticeBackgroundImage(dialog.FileName))if(image==null){MessageBox.Show(this,"无法读取所选图片。","浏览图片");return;}
                SaveQualemexSetting(BackgroundImageKey,dialog.FileName);
            }
            navigate("背景");
        };
        choices.Controls.Add(browse);
        FlowLayoutPanel colors = PracticeBackgroundPalette(preview);
        Action refreshAlbum;
        // The album hands each loaded bitmap to showImage. The active predicate stops the
        // slideshow once the preview is disposed.
        FlowLayoutPanel album = PracticeBackgroundAlbum(preview, () => !preview.IsDisposed, bitmap => showImage(selectedImage, bitmap), out refreshAlbum);
        Control fitRow = null;
        // Because && binds tighter than ?:, the reader returns null only for "background" in
        // legacy mode. Legacy writes go into practiceSettings under a "个性化/" prefix without
        // rebuilding. Other writes are saved and the page is rebuilt.
        FlowLayoutPanel columns=QualemexSettings.ControlsFor(settings,438,key=>key=="background" && legacy ? null : ReadQualemexSetting(key),values=>{if(legacy)foreach(var pair in values)practiceSettings["个性化/"+pair.Key]=pair.Value;else {SaveQualemexSettings(values);navigate("背景");}},()=>{},null,false,false,false);
        columns.Location=new Point(24,preview.Bottom+16);columns.Padding=Padding.Empty;
        // A row is visible only while it is enabled, and it keeps following later Enabled changes.
        // Disabling the fit row below therefore hides it.
        foreach (Control row in columns.Controls) {
            row.Visible=row.Enabled;
            row.EnabledChanged += delegate { row.Visible = row.Enabled; };
        }
        // Rows are looked up by control Name. The label and combo box lookups that follow throw if
        // the background row lacks exactly one combo box or has no label.
        fitRow = columns.Controls["row-fit"];
        var backgroundRow = columns.Controls["row-background"];
        var modeCombo = backgroundRow.Controls.OfType<ComboBox>().Single();
        backgroundRow.Controls.OfType<Label>().First().Text="背景类型";
        if(legacy)modeCombo.AccessibleName="背景类型";
        columns.Controls.Add(choices);columns.Controls.Add(colors);columns.Controls.Add(album);
        // Tracing the calls: choices moves to 1, colors to 2, then album to 1, which pushes the
        // other two down. The result is first row, album, choices, colors, then the remaining
        // rows. Only the panel matching the mode is made visible.
        columns.Controls.SetChildIndex(choices,1);columns.Controls.SetChildIndex(colors,2);columns.Controls.SetChildIndex(album,1);
        choices.Visible=selectedMode=="图片";colors.Visible=selectedMode=="纯色";album.Visible=selectedMode=="幻灯片放映";
        // A slideshow mode scans the album folder right away. Otherwise the album caption stays
        // empty until the user browses.
        if (selectedMode == "幻灯片放映") refreshAlbum();
        fitRow.Enabled=selectedMode!="纯色";
        content.Controls.Add(preview);content.Controls.Add(columns);
        var related = new Panel{Width=180,Height=104,Top=preview.Top};
        TextAt(related, "相关设置", 0, 0);
        DisplayLink(related, "调整颜色", 0, 29, () => navigate("颜色")).Width = related.Width;
        DisplayLink(related, "设置锁屏界面", 0, 57, () => navigate("锁屏界面")).Width = related.Width;
        content.Controls.Add(related);
        // At 840 pixels or wider, the panel sits 24 pixels right of the preview; for example, a
        // preview right edge of 440 gives left 464. Narrower content pins it 18 pixels from the
        // right edge.
        EventHandler placeRelated = (sender, arguments) => {
            bool wide = content.ClientSize.Width >= 840;
            if (wide) { related.Left = preview.Right + 24; related.Top = preview.Top; return; }
            related.Left = content.ClientSize.Width - related.Width - 18;
            related.Top = preview.Top;
        };
        // Unsubscribing on dispose keeps later resizes of content from moving a panel that has
        // been cleared away.
        related.Disposed += (sender, arguments) => content.ClientSizeChanged -= placeRelated;
        // Re-layout related settings on resize.
        content.ClientSizeChanged += placeRelated;
        placeRelated(content, EventArgs.Empty);
    }

    /// <summary>
    /// Caps the longer side at 1600 pixels and never enlarges. For example, 3200x1800 gives scale
    /// 0.5 and 1600x900, and each side is at least 1. The copy lets the source image be disposed,
    /// so the file is released. Callers treat null as an unreadable file.
    /// </summary>
    static Bitmap LoadPracticeBackgroundImage(string path) {
        try {
            using (Image original = Image.FromFile(path)) {
                double scale = Math.Min(1, 1600d / Math.Max(original.Width, original.Height));
                return new Bitmap(original, Math.Max(1, (int)(original.Width * scale)), Math.Max(1, (int)(original.Height * scale)));
            }
        } catch (System.IO.IOException) { return null;
        } catch (UnauthorizedAccessException) { return null;
        } catch (ArgumentException) { return null;
        } catch (OutOfMemoryException) { return null; }
    }

    /// <summary>
    /// Background palette with "藏蓝色" as the initial choice when no "bgcolor" is stored.
    /// </summary>
    FlowLayoutPanel PracticeBackgroundPalette(Control preview) {
        return PracticeColorPalette("bgcolor", "选择背景色", "背景颜色", "藏蓝色", BackgroundColorNames, BackgroundColorValues, preview);
    }

    /// <summary>
    /// The panel's Text holds the current choice, either a palette name or a "#rrggbb" string. Each
    /// tile compares its name with it when painting to decide whether to draw the selection frame.
    /// </summary>
    FlowLayoutPanel PracticeColorPalette(string key,string title,string accessibleName,string initial,string[] names,int[] values,Control preview) {
        FlowLayoutPanel panel = BackgroundOptions(title);
        panel.Name="field-"+key;panel.AccessibleName=accessibleName;
        // Grid height is 48 pixels per full row of 8 by integer division. For example, 24 names
        // give 144 and 20 names give 96.
        FlowLayoutPanel grid = new FlowLayoutPanel{Width=385,Height=48*(names.Length/8),Margin=Padding.Empty};
        panel.Controls.Add(grid);
        ToolTip tip=new ToolTip();panel.Disposed += delegate {tip.Dispose();};
        panel.Text=ReadQualemexSetting(key) ?? initial;
        // Saves and repaints in place: Invalidate(true) also repaints the tiles so the frame
        // moves, and the preview picks up the color.
        Action<string> choose = name => {panel.Text=name;SaveQualemexSetting(key,name);grid.Invalidate(true);preview.Invalidate();};
        for (int i = 0; i < names.Length; i++) {
            string name = names[i];
            Color color = PaletteColor(name, names, values, values[0]);
            Button tile = new Button{AccessibleName=name,Size=new Size(42,42),Margin=new Padding(3),FlatStyle=FlatStyle.Flat,BackColor=color,UseVisualStyleBackColor=false};
            tile.FlatAppearance.BorderSize=0;tile.FlatAppearance.MouseOverBackColor=color;
            tile.Paint += delegate(object sender, PaintEventArgs e) {if(name==panel.Text){Control current=(Control)sender;using(var pen=new Pen(WindowsBlue,3))e.Graphics.DrawRectangle(pen,1,1,current.Width-3,current.Height-3);}};
            tile.Click += delegate {choose(name);};
            tip.SetToolTip(tile,name);grid.Controls.Add(tile);
        }
        Button custom = new Button{Text="自定义颜色…",AccessibleName="自定义颜色",AutoSize=true,MinimumSize=new Size(106,30)};
        panel.Controls.Add(custom);
        custom.Click += delegate {
            using (var dialog=new ColorDialog{FullOpen=true}){
                if(dialog.ShowDialog(this)!=DialogResult.OK)return;
                // Stored as "#" plus lowercase two-digit hex. For example, R=31, G=59, B=102 gives
                // "#1f3b66", which PaletteColor parses back. No tile matches it, so no tile is
                // framed.
                choose("#"+dialog.Color.R.ToString("x2")+dialog.Color.G.ToString("x2")+dialog.Color.B.ToString("x2"));
            }
        };
        return panel;
    }

    /// <summary>
    /// Names or hex strings that cannot be resolved fall back to 0x1F3B66.
    /// </summary>
    static Color PracticeBackgroundColor(string color) { return PaletteColor(color, BackgroundColorNames, BackgroundColorValues, 0x1F3B66); }

    /// <summary>
    /// A palette name wins first. Otherwise the value must be exactly "#" plus six characters that
    /// parse as hex; anything else, including null, uses the fallback. Alpha is forced to 0xFF, so
    /// "#1f3b66" yields opaque 0x1F3B66.
    /// </summary>
    static Color PaletteColor(string name, string[] names, int[] values, int fallback) {
        int index = Array.IndexOf(names, name), value;
        if (index >= 0) value = values[index];
        else if (name == null || name.Length != 7 || name[0] != '#' || !int.TryParse(name.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out value)) value = fallback;
        return Color.FromArgb((int)(0xFF000000 | (uint)value));
    }

    /// <summary>
    /// Vertical auto-sized panel whose first child is the title label; callers append their own
    /// controls below it.
    /// </summary>
    static FlowLayoutPanel BackgroundOptions(string title) {
        FlowLayoutPanel result = new FlowLayoutPanel{AutoSize=true,WrapContents=false,FlowDirection=FlowDirection.TopDown,Margin=new Padding(0,5,0,15)};
        result.Controls.Add(new Label{Text=title,AutoSize=true,Margin=new Padding(3,0,0,6)});
        return result;
    }

    /// <summary>
    /// Runs a slideshow over the image files of the stored folder. The scan runs only when the
    /// caller invokes refresh or the user picks a folder, and refresh is returned through the out
    /// parameter.
    /// </summary>
    FlowLayoutPanel PracticeBackgroundAlbum(Control preview, Func<bool> active, Action<Bitmap> show, out Action refresh) {
        string folder=ReadQualemexSetting("practiceBackgroundAlbum");
        FlowLayoutPanel panel = BackgroundOptions("为幻灯片选择相册");
        Label caption = new Label { Width=380, Height=34, AutoEllipsis=true, TextAlign=ContentAlignment.MiddleLeft, Padding=new Padding(8,0,0,0), BackColor=Color.FromArgb(239,244,250), AccessibleName="幻灯片相册" };
        Button browse = new Button { Text="选择相册…", AccessibleName="浏览相册", AutoSize=true, MinimumSize=new Size(105,30) };
        panel.Controls.Add(caption); panel.Controls.Add(browse);
        // A Windows Forms timer, so ticks and bitmap hand-offs run on the UI thread. It is
        // disposed together with the preview.
        Timer timer = new Timer();
        preview.Disposed += delegate { timer.Dispose(); };
        string[] files=new string[0];
        string[] extensions={".jpg",".jpeg",".png",".bmp",".gif"};
        int index=0;
        Random random=new Random();
        Action display=null;
        // Shows the current file and advances the index with wraparound, then waits a random 6000
        // to 12999 ms. It stops when the page is inactive or no files remain. An unreadable file
        // passes null to show.
        display = delegate {
            if (!active() || files.Length == 0) { timer.Stop(); return; }
            show(LoadPracticeBackgroundImage(files[index]));
            index=(index+1)%files.Length;
            timer.Interval=6000+random.Next(7000);timer.Start();
        };
        timer.Tick += delegate { display(); };
        Action update = delegate {
            timer.Stop();
            // Keeps files whose extension matches the list in any letter case, sorted by path. A
            // null or missing folder yields no files and the unreadable-folder caption.
            files = Directory.Exists(folder) ? Directory.GetFiles(folder).Where(file => Array.Exists(extensions, item => item == Path.GetExtension(file).ToLowerInvariant())).OrderBy(item => item).ToArray() : new string[0];
            caption.Text=Directory.Exists(folder)?("当前相册："+folder):"（无法读取这些图片文件）";
            // Starts at a random file and then proceeds in order.
            if(files.Length>0){index=random.Next(files.Length);display();}
        };
        // Cancelling keeps the current folder and does not rescan.
        browse.Click += delegate {using(var dialog=new FolderBrowserDialog{Description="选择一个包含图像的文件夹"}){if(dialog.ShowDialog(this)!=DialogResult.OK)return;folder=dialog.SelectedPath;SaveQualemexSetting("practiceBackgroundAlbum",folder);} update();};
        refresh=update;return panel;
    }

    /// <summary>
    /// Clears to a dark color first so uncovered areas are filled. "平铺" tiles from the origin and
    /// "拉伸" stretches. The rest center a scaled copy: "居中" at 1, "适应" at the smaller ratio, and
    /// other values such as "填充" at the larger.
    /// </summary>
    static void PaintPracticeBackgroundImage(Graphics graphics, Rectangle canvas, Image image, string fit) {
        graphics.Clear(Color.FromArgb(0x1D, 0x26, 0x32));
        if (fit == "平铺") { using (var brush = new TextureBrush(image)) graphics.FillRectangle(brush, canvas); }
        else if (fit == "拉伸") graphics.DrawImage(image, canvas);
        else {
            double scaleX = (double)canvas.Width / image.Width, scaleY = (double)canvas.Height / image.Height;
            double scale = fit == "居中" ? 1 : fit == "适应" ? Math.Min(scaleX, scaleY) : Math.Max(scaleX, scaleY);
            // For a 416x234 canvas and an 800x800 image: "适应" scales by 0.2925 to 234x234 at x=91.
            // The larger-ratio mode scales by 0.52 to 416x416 at y=-91, overflowing top and
            // bottom.
            int w = Math.Max(1, (int)Math.Round(image.Width * scale)), h = Math.Max(1, (int)Math.Round(image.Height * scale));
            graphics.DrawImage(image, (canvas.Width - w) / 2, (canvas.Height - h) / 2, w, h);
        }
    }

    void ShowNativeLockScreen(Panel content, Action power) {
        var pages = QualemexSettings.Pages("qualemex-wallpaper");
        var page = pages.Single(item => item.title == "锁屏界面");
        // Only "lockMode" gets fallbacks: the legacy practiceSettings entry, then "图片". Other keys
        // read straight from settings.
        Func<string,string> read=key=>{string value=ReadQualemexSetting(key);return key=="lockMode"&&value==null?(practiceSettings.TryGetValue("个性化/锁屏界面",out value)?value:"图片"):value;};
        // Writes are saved directly without rebuilding the page.
        var columns = QualemexSettings.ControlsFor(page, 438, read, SaveQualemexSettings, () => {}, null, false, false, false);
        columns.Location = new Point(24, 75);
        columns.Padding = Padding.Empty;
        content.Controls.Add(columns);
        // The dialogs share the same pages and reader, so they see the same lockMode fallback.
        WindowsPersonalizationDialogs dialogs = new WindowsPersonalizationDialogs { pages = pages, read = read, owner = this };
        AddSettingsLink(columns, "高级幻灯片放映设置", dialogs.showSlideshowSettings);
        AddSettingsLink(columns, "屏幕超时设置", power);
        AddSettingsLink(columns, "屏幕保护程序设置", dialogs.showScreenSaverSettings);
    }

    void ShowPersonalizationStart(Panel content, Action chooseFolders) {
        string[] settings = {"tiles", "appList", "recent", "frequent", "startSuggestions", "fullStart", "recentOpened"};
        string[] labels = {"在“开始”菜单上显示更多磁贴", "在“开始”菜单中显示应用列表", "显示最近添加的应用", "显示最常用的应用",
            "偶尔在“开始”菜单中显示建议", "使用全屏“开始”屏幕", "在“开始”菜单或任务栏的跳转列表中以及文件资源管理器的“快速使用”中显示最近打开的项"};
        for (int i = 0; i < settings.Length; i++) {
            // Rows are 65 pixels apart. The seventh toggle has the long label and gets width 440,
            // and "startSuggestions" is shown disabled.
            var check = PersonalizationToggle(content, settings[i], labels[i], 20, i * 65, i == 6 ? 440 : 0, null);
            if (settings[i] == "startSuggestions") check.Enabled = false;
        }
        // The folders link at 476 sits below the last toggle at 390, and the scroll height of 519
        // leaves room under it.
        DisplayLink(content, StartFoldersTitle, 20, 476, chooseFolders).Width = 430;
        AddQualemexSettingsHelp(QualemexSettingsRightPanel(content), 0, 94);
        content.AutoScrollMinSize = new Size(0, 519);
    }

    void ShowPersonalizationStartFolders(Panel view, string[] options, Action back = null, Action home = null) {
        // Without callbacks, back reopens the "开始" page and home reopens the settings launcher.
        var content = PersonalizationSubpage(view, StartFoldersTitle, "返回开始", back ?? (() => ShowQualemexSettings(view, "开始", 0)), home ?? (() => ShowQualemexSettingsLauncher(view, true)));
        Panel group = new Panel { Name = "field-startFolders", AccessibleName = "开始菜单文件夹", Location = new Point(18, 12), Size = new Size(270, options.Length * 65) };
        content.Controls.Add(group);
        // Stored as the "|"-joined names of the checked folders. A missing setting splits to one
        // empty token, so nothing is checked.
        string[] selected = (ReadQualemexSetting("startFolders") ?? "").Split('|');
        // The choices array is stored on the state before any CheckedChanged handler is attached,
        // so save sees the full array.
        WindowsStartFoldersState state = new WindowsStartFoldersState { group = group, selected = selected, owner = this, view = view };
        NetworkToggle[] choices = state.choices = options.Select(state.folderToggle).ToArray();
        EventHandler save = state.save;
        foreach (NetworkToggle item in choices) item.CheckedChanged += save;
        content.AutoScrollMinSize = new Size(0, group.Bottom);
    }

    /// <summary>
    /// Clears the view and builds a header with back and home buttons over a scrolling white
    /// content panel, which is returned for the caller to fill.
    /// </summary>
    QualemexScrollPanel PersonalizationSubpage(Panel view, string title, string backName, Action back, Action home) {
        Clear(view);
        Panel header = new Panel { Dock = DockStyle.Top, Height = 95, BackColor = Color.White };
        QualemexScrollPanel content = new QualemexScrollPanel { Dock = DockStyle.Fill, BackColor = Color.White };
        // The fill panel is added before the top header, so the header docks first and the content
        // fills the space below it.
        view.Controls.Add(content);
        view.Controls.Add(header);
        AddQualemexSettingsBack(header, backName, back);
        Button homeButton = ButtonAt(header, "\uE80F", new Rectangle(8, 43, 40, 40), Color.White, Color.Black, home);
        homeButton.AccessibleName = "设置主页";
        homeButton.TextAlign = ContentAlignment.MiddleCenter;
        homeButton.Padding = Padding.Empty;
        // The font is created per page and disposed with the home button.
        Font glyphFont = new Font("Segoe MDL2 Assets", 15f);
        homeButton.Font = glyphFont;
        homeButton.Disposed += delegate { glyphFont.Dispose(); };
        Heading(header, title, 53, 45);
        Panel right = QualemexSettingsRightPanel(content);
        TextAt(right, "有疑问？", 0, 13);
        QualemexSideLink(right, "获取帮助", 39, 0);
        return content;
    }

    void ShowPersonalizationTaskbar(Panel content, QualemexSettingPage page, Action<string> open, bool legacy = false) {
        string[] settings = {"lockTask", "autoHide", "tabletAutoHide", "smallTaskButtons", "taskPeek", "taskPowerShell", "taskBadges"};
        string[] labels = {"锁定任务栏", "在桌面模式下自动隐藏任务栏", "在平板模式下自动隐藏任务栏", "使用小任务栏按钮",
            "当你将鼠标移动到任务栏末端的“显示桌面”按钮时，使用“速览”预览桌面",
            "当我右键单击“开始”按钮或按下 Windows 键 + X 时，在菜单中将命令提示符替换为 Windows PowerShell",
            "在任务栏按钮上显示角标"};
        // Rows are 65 pixels apart, with 17 extra before the seventh. The sixth label is long and
        // gets width 430. Legacy mode passes each label as an override except the seventh, which
        // gets different wording, and non-legacy passes null.
        for (int i = 0; i < settings.Length; i++) PersonalizationToggle(content, settings[i], labels[i], 20, i * 65 + (i == 6 ? 17 : 0), i == 5 ? 430 : 0, legacy?i==6?"在任务栏按钮上显示徽章":labels[i]:null);
        QualemexSettingField positionField = page.fields.Single(field => field.key == "taskPos"), combineField = page.fields.Single(field => field.key == "combine");
        PersonalizationChoice(content, positionField.key, positionField.label, 490, 338, new[] {"靠左", "顶部", "靠右", "底部"}, "底部", legacy);
        PersonalizationChoice(content, combineField.key, combineField.label, 575, 440, new[] {"始终合并按钮", "任务栏已满时", "从不"}, "始终合并按钮", legacy);
        DisplayLink(content, "如何自定义任务栏？", 20, 650, null);
        DisplayCaption(content, "通知区域", 20, 712, true, 0, false);
        // Each link from the page opens by its label, stacked 39 pixels apart starting at 747.
        foreach (var destination in page.links.Select((label, linkIndex) => new { label, index = linkIndex })) {
            Button link = DisplayLink(content, destination.label, 20, 747 + destination.index * 39, () => open(destination.label));
            link.AccessibleName=destination.label;
        }
        DisplayCaption(content, "人脉", 20, 858, true, 0, false);
        var showPeople = PersonalizationToggle(content, "taskPeople", "在任务栏上显示联系人", 20, 906, 0, legacy ? "在任务栏上显示联系人" : null);
        // Options are the all-in-icon entry followed by "1" through "10", eleven in all, with "3"
        // as the default.
        var count = PersonalizationChoice(content, "taskPeopleCount", "选择要显示多少个联系人", 970, 140,
            new[] {"将所有人放入图标内"}.Concat(Enumerable.Range(1, 10).Select(i => i.ToString())).ToArray(), "3", false);
        var peopleNotices = PersonalizationToggle(content, "taskPeopleNotices", "显示“我的人脉”通知", 20, 1056, 0, null);
        var sounds = PersonalizationToggle(content, "taskPeopleSound", "收到“我的人脉”通知时播放声音", 20, 1121, 0, null);
        var suggestions = PersonalizationToggle(content, "taskPeopleSuggestions", "显示“我的人脉”应用建议", 20, 1186, 0, null);
        // The count and notices controls require "taskPeople" to be checked. Sounds also need
        // notices. Suggestions need notices or sounds. The rules run once at startup and again
        // when showPeople or peopleNotices changes.
        Action update = delegate {
            count.Enabled = peopleNotices.Enabled = showPeople.Checked;
            sounds.Enabled = showPeople.Checked && peopleNotices.Checked;
            suggestions.Enabled = showPeople.Checked && (peopleNotices.Checked || sounds.Checked);
        };
        showPeople.CheckedChanged += (sender, arguments) => update();
        peopleNotices.CheckedChanged += (sender, arguments) => update();
        update();
        AddQualemexSettingsHelp(QualemexSettingsRightPanel(content), 0, 94);
        content.AutoScrollMinSize = new Size(0, 1250);
    }
}
