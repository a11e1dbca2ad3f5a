using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Controls.Web;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// This is the implementation class of the logic used by <c>DynRenderableTextInput</c>.
    /// </summary>
    public class RenderableTextInputLogic
    {
        /// <summary>
        /// This is the derived delegate for use for InvalidChars. It is triggered when the number of invalid characters changes.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="message"></param>
        public delegate void InvalidCharsHandler(int error, string message);

        /// <summary>
        /// Event raised when the number of invalid characters changes.
        /// </summary>
        public event InvalidCharsHandler InvalidChars;                                      // event...

        /// <summary>
        /// Event raised when the text has been set.
        /// </summary>
        public event RenderableTextSet renderableTextSet;

        #region properties, fields
        /// <summary>
        /// Filter/Restrict which high byte is allowed to be entered. 0 means all.
        /// </summary>
        /// <value>Bit 0 for Latin-1, bit 1 for Symbols</value>
        public CharSetMask CharSet
        {
            // Checked bitwise by IsModeSupported; a value with no bits set allows neither Latin
            // nor symbol characters.
            get { return m_mode; }
            set { m_mode = value; }
        }

        /// <summary>
        /// The content of this control in <b>unicode</b> representation.
        /// </summary>
        /// <value>The content.</value>
        public String Text
        {
            get { return m_text; }
            set
            {
                // Stored as given and not checked; the event lets the visible control show the
                // text and redo its underlines.
                m_text = value;
                if (renderableTextSet != null)
                {
                    renderableTextSet(Text);
                }
            }
        }

        /// <summary>
        /// The content of this control in <b>device code</b> representation.
        /// </summary>
        /// <value>The device character rendering.</value>
        public String RenderableText
        {
            // Converted on every read; characters that cannot be shown are left out of the device
            // string.
            get { return UnicodeToDeviceCode(Text); }
            // A device string is turned back into Unicode before storing, so Text always holds
            // Unicode.
            set { Text = DeviceCodeToUnicode(value); }
        }

        /// <summary>
        /// Gets or sets number of invalid character errors. Because of nonsynchron method calls, this property is required to be distributed.
        /// </summary>
        /// <value>An integer value with the character error numbers.</value>
        public Int32 NumErrors
        {
            get
            {
                return m_numErrors;
            }
            set
            {
                m_numErrors = value;
            }
        }

        /// <summary>
        /// <c>WavePosition.Count</c> is encoded as: x(Start 1), x(Stop 1), x(Start 2), x(Stop 2), ..., x(Start n), x(Stop n).<br/>
        /// </summary>
        /// <value>An int-list representing the points where to start and stop a wave representation.</value>
        public List<Int32> WavePosition
        {
            get { return m_wavePos; }
            set { m_wavePos = value; }
        }

        /// <summary>Automatically corrects all invalid input of the box into valid input by removing the character.</summary>
        public bool AutoCorrectInput
        {
            get { return m_autoCorrectInput; }
            set { m_autoCorrectInput = value; }
        }

        /// <summary>Allows inserting of special command characters used for OSD graphics.</summary>
        public bool AllowCmdChars
        {
            get { return m_allowCmdChars; }
            set { m_allowCmdChars = value; }
        } 
        #endregion properties, fields

        #region members, variables
        /// <summary>The actual (active) character mode</summary>
        private CharSetMask m_mode = CharSetMask.ALL;

        /// <summary>The internally managed content, this is always unicode encoded</summary>
        private string m_text = "";

        /// <summary>The number of invalid characters found by the last check</summary>
        private Int32 m_numErrors;

        /// <summary>The start and stop positions of the wave underlines</summary>
        private List<Int32> m_wavePos;

        private bool m_autoCorrectInput;

        private bool m_allowCmdChars;

        /// <summary>The unicode translation map shared by all instances</summary>
        private static Dictionary<char, ushort> m_map = null;

        /// <summary>The source of the loaded map ("internal", "resource" or the software version of the device)</summary>
        private static string m_unicodeVersion = "";
        #endregion members, variables

        /// <summary>
        /// Constructor.
        /// </summary>
        public RenderableTextInputLogic()
        {
            // Created once per instance; the controls clear and refill it on each underline pass.
            m_wavePos = new List<Int32>();

            // Load the map. If it fails, try again every time an DynOSDControl is created.
            if (m_map == null)
            {
                // The map is static and shared, so only the first instance, or one after a failed
                // load, builds it.
                LoadDefaultMapInternal();
            }
        }

        #region public methods
        /// <summary>
        /// Loads the unicode translation map from the specified device. Is performed asynchronously.
        /// </summary>
        /// <param name="device">The device to read the map from.</param>
        public void LoadMapFromDevice(IDevice device)
        {
            // Nothing happens until some map has been loaded, because m_unicodeVersion stays empty
            // until then.
            if (m_unicodeVersion.Length == 0) return;

            // Do not use it if we are using the provided unicode and device doesn't support it.
            if (!Char.IsLetter(m_unicodeVersion[0]) && VersionTools.Compare(VersionTools.VersionType.VideoJetFirmware, m_unicodeVersion, device.SWVersion) >= 0) return;

            HttpFileTransferRcpp download = new HttpFileTransferRcpp();

            List<IDevice> devlist = new List<IDevice>(1);

            devlist.Add(device);
            download.Filename = "unicodemap.js";

            download.JobDone += OnDownloadComplete;
            download.StartDownload(null, devlist);
            // The version is recorded when the download starts, not when it finishes, so a second
            // call for the same device does not start another download.
            m_unicodeVersion = device.SWVersion;
        }
        #endregion public methods

        #region internal methods
        /// <summary>
        /// Loads the unicode translation map from the embedded ressource.
        /// </summary>
        protected void LoadMapFromResource()
        {
            System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetAssembly(GetType());
            // The resource is read as UTF-16, so the file must be stored in that encoding.
            System.IO.TextReader tr = new System.IO.StreamReader(myAssembly.GetManifestResourceStream("unicode.maps.unicode-compr.map"), Encoding.Unicode);
            string s = tr.ReadToEnd();
            tr.Close();

            // The string is passed by reference and set to null after loading, so the local copy
            // is released.
            LoadMapFromString(ref s);
            m_unicodeVersion = "resource";
        }

        /// <summary>
        /// Loads the internal unicode translation map from the embedded string. Used if device doesn't contain a "unicodemap.js"-file.
        /// </summary>
        protected void LoadDefaultMapInternal()
        {
            // Rebuilding is skipped when the internal map is already active, so repeated failures
            // cost nothing.
            if (!m_unicodeVersion.Equals("internal"))
            {
                // Each character's position sets its device code: the first character gets 0xE001,
                // the next 0xE002, and so on. Blanks fill code slots and all map to space.
                string s = "在子字左障 制指 正 白 闭宾 常畅场朝 车 传  导到 灯等第 低电点 队  东港   关 故国 工  海  候欢环华  呼机 际计  监检建交进街 究局距京开 控 宽里理 离联亮良临  门南 前桥请  散 塞  送上摄时使 市视事试输疏术首水提体同 图外西系下先  像  学研 阳 意已谊因  友右由用 园厂万与亿个广义卫飞习马乡 无韦专艺厅历区冈贝见气长币从仑仓风仅凤鸟为忆订 认 办邓劝双书击节龙厉灭 轧卢业旧帅归叶号叹们仪丛尔乐处 务刍邝冯闪兰汇头汉宁讨写让礼训讯记辽边发对纠驭丝动执巩扩扫扬亚 权过协压厌页夺达夹轨尧迈毕贞师当尘吓团屿岁则刚网迁乔伟 伤伦 伪会杀众爷伞创杂负壮妆庆刘产问闯汤兴讲讳军谍讷许訢论讼讽农设访诀寻尽孙阵 阶阴妇妈戏观买纡红纣驮纤纥驯纨约级纪驰纫寿麦玛 远违韧运抚坛坏抠坜扰坝贡抡抢坟护壳块声报拟芜苇芸 苍严芦劳苏极杨两丽医励还矶歼来轩连邺坚 县旷围吨邮员财岗帐针钉乱邻肠龟鸠条岛邹饪饭饮冻状亩库疗应这庐闰闲间闷灿灶沤沦沧沟沪怀怄忧沥穷证诃启评补识怍诊词诏译灵层迟张陆陇陈坠鸡纬驱纯纲纵纶纷纸纹纺驴纽纾玮 责现规拢担顶拥势拦拧拨择茏茎枢枥枞枪枫丧画枣卖 矿码厕奋态瓯 殴垄郏顷转斩轮软鸢齿贤 罗帜凯峄败账贩贮购钎钓侠侦侧凭货质径觅贫鱼备饶饰饱饲饴变庞庙剂废闸闹郑单炜浅泻泼泽泾宝宠审帘实 诗恢诚衬 诛话诞询诣该详诩肃隶录弥陕驾 艰线练组绅细驶驸驷驹终织绉驻绊驼绌绍驿绎经贯贰帮项挠赵挡垫挤挥荚带荞荣荧药标栈栎栏柠树砖砚牵鸥残 轲轳轴轶轻战览竖尝显贵虾蚁蚂虽剐郧勋响峡帧罚贴钞钟钢钠钥钧钩鈄氢选适狱贸饺饼峦弯将奖亲飒闺笃俩贷顺剑须胧胆狮独闻闽阀阁 养类娄总炼烂浇浊测浏济浑浒浓恼举宪窃诫语 误诱诲说诵垦昼费险贺垒娆娇绑绒结骁绕骄绘骆骈绞骇统给绚络绝艳顽盏捞载盐损塤捡挚热壶聂莱莲恶莹桡档桦桧桩样贾础顾轿较顿鸬虑紧晓鸭晕崂罢圆贼赃钱钳铁铃铅敌积 笔债倾赁舰舱耸爱颁脏脑胶栾恋桨浆斋资竞阅郸烦烧烛递涛涝涞涟涤润涧涨烫涩  窍 诸读课谁调谅谈 恳剧难预骋娟绣验 继骏焘琐掷掸据掺掼职营萧萨梦硕龚辅辆堑悬跃蛵崭逻赈婴赊铐铝铜银笺笼 盘龛鸽领脸猎馆盖断兽鸿渐渑渊渔惭惯祷谌谋谎谐裆祸谓谛弹隐婶颈绩绪续骑绳骓维绵综绽绿琼辇趋揽搂搅蒋韩椭确暂辈凿辉赏喷践遗赐铸铺储惩释鲁飓惫销锁锈锋锐筑装蛮阔粪窝愤滞湿溅湾谢谣谦属缆缉缎缓编缘摆摊蓝蓟颐献榄榈赖碍雾辐辑频错锤锦辞筹签简颖雏 粮 满滤滥滦滨滩骞缚缝缠缤墙槛槟殡辖镀稳箩箫鲜馒潇潍赛谭谱缥骠骡缧缩缪撵聪樱飘辘题踯噜嘱镇颜额鹤颠赝赠镖镜辩缴辫赢懑骤鹰颤赣逢握宛或院宇雨云旺横王翁黄屋牡乙卸恩温音化何械界概冠寒官干感敢汽季鬼供境强熊群郡刑型遣元原玄孝宏巧巷康恒慌拘攻杭校構江洪今困婚昏根沙察擦晒三山撒蚕磁而鹿七室就州愁拾洲秀秋集十匠召商唱宵少庄彰 招捷昌植色蝕 信心慎振晉申暗案以位威慰易移影映永英液疫益越佳可果架歌河花垣郭隔革岳甘看岸吉卻客腳丘久休救仰斤琴禁形敬景桂警限固胡雇鼓 甲皇硬耕行衡郊降座再最裁酸 四志思支止斜者遮柔重祝熟出春瞬竣准循沼湘焦照省肖神辛震迅廚井域育引援沿煙燕苑奧往我雅解回改茅玩眼岩雁喜基奇旗期棋牛去近金九句空偶寓遇激血月圈御功忽材坂昨柵窄策紫至寺寂主守朱珠 酒 周遵初暑女徐丈睡随嵩世是征成政整睛         俗族  但    跳鼎泥摘滴撤典天店豆堂 洞如年燃粘乃之能 八半反百漂票表福複分焚文兵平法坊妨忙房暴望味密湊民名佑勇 夕立流溜旅露廊朗狼老六醒靜稅石赤祖租阻宋匝搜太戴泰暖段知智池竹蓄沈珍津追坪吊殿渡度土党冬得 特屯播牌背配倍梅搬板班晚苗富府片篇遍便防墨沒本翻棉模毛蒙目搖洋羊要遙涼量和雪槽争相走增台只茶柱注 停定帝庭廷梯塔塘 桃答二日入漠碑避微美普武葡部墓簿奉峰放方 磨麻埋幕亦又慢柳淀螺雷落璃裂一尸尹尺火乍卉卯孕尼瓦乓圳圭夷宅汕舌舟佛冶劫吾呈囤坎尾岔彤役抑旱杖沐甬甸皂邢卓坷拋昔丁刀力刃士寸巾才不丰互允內冗切勻勿匹午孔戶扎斗木欠比付代令充冊凹卡占古另史失它巨布必打扒扑未末犯玉甩田皮伍伏件任份列划印吃存式扣扛曲次灰米自衣串住伺伸作兌克兔別判刪刨助吞否呆吹吸址均序床戒抄抖扶把批扳折投更束杆杠求沉决冲牢私角身那采並侍例佩其券刷刺刮取受命垃夜始宗居底念承拉拌抽押抱拖拆服朋林杯松泳沽沾波泄油治炒炊爬版物的盂社股臥舍返邵附非亭侵保俞完剎匍厚咨垂契封屏律扁按拼括栓挑施柿枯柄柑柚歪毒洗活洽派泵玻甚 砂砍禹禺秒缸范面食乘毫借俱修兼剖剔剝埂埔夏套容射展峪差弱悟悍扇捕捆挽效料晌朔桌栽柴桐格株 殊殉消浙涉浴烘留皋眨 砸破祠祟秤秘粉紗素索缺羔耘茫荔荊荐草袁起逆迷退陡除乾假做健偕偏匾啤堆堵孰宿崛庸彩探措捱掉教晨梁梆添混深淮淄焊犁率球痕盆盛硫符粗脫莘荷被袋 逐透陪陵 割喘喻堤堡壹媒嵌彭惠慨掌揩換敞斯晾曾替森棒款游渠渣減湛渤渝溉皖窖絮翔菩菱趁逸鄂酥隋陲黑催勤塑廈搭椰榆溯滇溪矮碎粳粵聘 葵蜀衙雍 墅榭翟蓉需僻墟墩撞潼磅碾磐箱蔬趟踩冀壁操融隧霍 疆蘑 价垛洒种涂漷                                                       !  $%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\] _`abcdefghijklmnopqrstuvwxyz{|}~  üéâäà  ê è îìÄÂÈ   öòûù ÖÜ     áíóú                                                             ß                      °                                                                                                                                                                                                                                                                              視  統                                                                                           終                                               紅       級                                                齐               阿愛   陰隱吋  運橫欧 黃    溫穩      開 崖    幹 機 規記貴 軌騎技 共協 強橋況 軍啟 賢鍵    源后好     叉  捌 叁 產算 示      週 升哨 小 廠 職   新安  委椅異 維雲  衛 加嘉家科   華課貨各核 掛環監 管簡緩艦間 館   宮 業   緊  攜 計  迎  庫湖顧五   航  講鋼 坐 載際餐司       車  術  章証診進 訊陣   園延遠 央 駕 快 滑  器   棄 給   銀 玖具    後護 光 口香高合告 骨 財  試資     準巡 所署傷 城場情推 数     星  生 閃 全造側息測速村多達棚谷短端超長頂直  踏逃頭 動  導 道認  伴  鼻   覆 噴     務霧 有遊離陸  路 楼  青   籍接 掃 帶待 壇男值 置築通 電都督巴 霸  品賓頁 舖北 明盟儲 預幼 瞭綠臨 仙專 旋穿線槍 裝鎗大窒中駐偵訂 島東棟燈灘   買泊飛備  腐阜  風副步輔包報 門欄零 聯    人          川     仁  公 卅  手      丙    凸  仟  叫            企危向 地 收 即 坑壯  岐 李    邦  佰兩  坡 宜            急  昱查柒 泉    剛 旁  氣浪  矩站 區 售國將 排 清組船處設 途 鳥勞博  廁 氮 程窗絕註象貳隊  圓   溝煤當 萬 罩肆 遂鉛 團圖漢 精臺領層廣 輛 應總檯舊轉攝廳觀                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                   榜蹭  囪德柜截裙撕澡                                             ";

                LoadMapFromString(ref s);
                m_unicodeVersion = "internal";
            }
        }
        /// <summary>
        /// Loads the unicode translation map from the specified string. At most 4095 characters are used.
        /// </summary>
        /// <param name="unicode">The unicode translation string; the position of a character defines its device code.</param>
        protected void LoadMapFromString(ref string unicode)
        {
            LoadMapFromString(ref unicode, 0, unicode.Length, false);
        }

        /// <summary>
        /// The string that is used to convert unicode to a subset (range 57344 to 61439) - creates dictionary and fills translation map.
        /// </summary>
        /// <param name="unicode">A string containing a byte sequence of unicode characters with translation.</param>
        /// <param name="offset">Index of the 1st character to be considered.</param>
        /// <param name="strlen">Valid length of unicode byte sequence (at most 4095 characters are used)</param>
        /// <param name="cleanCtrlChar">Skip single escape characters '\' (used to process the map file downloaded from the device).</param>
        protected void LoadMapFromString(ref string unicode, Int32 offset, Int32 strlen, bool cleanCtrlChar)
        {
            // With offset 11 and strlen 5000: max = 4095 + 11 = 4106, so at most 4095 codes are
            // assigned, from 0xE001 to 0xEFFF.
            Int32 max = Math.Min(4096 - 1, strlen) + offset;                            // the range 57344 to 61439 contains 4096 logical values (4095 plus terminating zero-character)
            // A new dictionary is filled and then assigned to the shared field. Readers can see an
            // unfinished map while it is being filled.
            m_map = new Dictionary<char, ushort>(max);

            ushort value = 0;
            for (; offset < max; offset++)
            {
                // filter out the single escape characters of the map file
                if (cleanCtrlChar && (offset != max - 1) && (unicode[offset] == '\\') && (unicode[offset + 1] != '\\'))
                    continue;

                // If a character appears twice, the later position wins. The space padding
                // repeats, so without the line below space would map to its last slot.
                m_map[unicode[offset]] = (ushort)(0xE001 + value++);
            }

            unicode = null;

            // make sure that 'Space' is always available.
            m_map[' '] = (ushort)0xE820;
        }
        #endregion internal methods

        #region private methods
        /// <summary>
        /// called on completion of the download of "unicodemap.js"; the map is loaded from the data of the device, on failure the internal map is used
        /// </summary>
        /// <param name="success">true: load of remote stream completed (successfully), false: load fault</param>
        /// <param name="job">job.payload: data stream of the remote source</param>
        private void OnDownloadComplete(Boolean success, HttpFileTransferRcpp.Job job)
        {
            if (success)
            {
                string oldMap = job.payload;
                // We need to skip the "var ucmap=" from the file.
                int offset = "var ucmap=".Length + 1;

                // Locking data to avoid concurrency, as the map might be replaced at any time.
                lock (m_map)
                {
                    LoadMapFromString(ref oldMap, offset, oldMap.Length - offset - 2, true);
                }
            }
            else
            {
                // A failed download falls back to the built-in map; this changes nothing if the
                // internal map is already active.
                LoadDefaultMapInternal();
            }
        }
        #endregion private methods

        #region public and protected functions

        internal bool IsModeSupported(CharSetMask cSet)
        {
            // True if any bit of cSet is on in the current mode.
            return ((cSet & m_mode) != 0);
        }

        protected bool IsLatinChar(char c)
        {
            // A character fits here if its high byte is zero and command characters are allowed or
            // the key filter accepts it.
            return ((c & 0xFF00) == 0 && (m_allowCmdChars || XmlStringValueController.KeyPassed(c)));
        }

        protected bool IsSupportedLatinChar(char c)
        {
            return ((c & 0xFF00) == 0 && IsModeSupported(CharSetMask.LATIN));
        }

        protected bool IsSupportedSymbol(char c)
        {
            return (IsModeSupported(CharSetMask.SYMBOLS) && m_map.ContainsKey(c));
        }

        protected bool IsSupportedCmdChar(char c)
        {
            return m_allowCmdChars || XmlStringValueController.KeyPassed(c);
        }

        /// <summary>
        /// Checks whether the character is supported by the active character mode.
        /// </summary>
        /// <param name="c">The character to be checked.</param>
        /// <returns>True if the character is supported, false otherwise.</returns>
        public bool CharIsSupported(char c)
        {
            // Characters above 0xFF, or any character when Latin is switched off, can only be
            // supported through the symbol map.
            if (!IsSupportedLatinChar(c))
                return IsSupportedSymbol(c);

            // Even an 8-bit character is rejected if command characters are not allowed and the
            // key filter rejects it.
            return IsSupportedCmdChar(c);
        }

        /// <summary>
        /// Translates the given device-codec to unicode with the given map. <br/>
        /// Does disallow to use symbols, if latin-characters exists in mode and symbols are of higher byte-length than the latin version.
        /// </summary>
        /// <param name="txt">The given device-code to translate.</param>
        /// <returns>The constructed unicode-string from the device-code representation.</returns>
        public string DeviceCodeToUnicode(string txt)
        {
            ushort ch;
            for (Int32 i = 0; i < txt.Length; i++)
            {
                ch = (ushort)txt[i];

                // Only codes 0xE000–0xEFFF are translated. The map is searched from the value
                // side, so each character costs a full pass over up to 4095 entries.
                if (IsModeSupported(CharSetMask.SYMBOLS) && (ch >= 0xE000) && (ch < 0xF000))
                {
                    foreach (KeyValuePair<char, ushort> p in m_map)
                    {
                        if (p.Value == ch)
                        {
                            // A code with no map entry is left as it is.
                            txt = txt.Substring(0, i) + p.Key.ToString() + txt.Substring(i + 1);
                            ch = (ushort)p.Key;
                            break;
                        }
                    }
                }
                if (m_autoCorrectInput)
                {
                    if (IsModeSupported(CharSetMask.LATIN) && ((ch & 0xFF00) != 0))
                    {
                        // A character is removed at most once; the second check runs only if
                        // the first one kept it.
                        txt = txt.Remove(i--, 1);
                    }
                    else if (!m_allowCmdChars && !XmlStringValueController.KeyPassed((char)ch))
                    {
                        txt = txt.Remove(i--, 1);
                    }
                }
            }
            return txt;
        }

        /// <summary>
        /// Translates the given unicode to device-codec with the given map. <br/>
        /// Does not allow unknown symbols in the device code.
        /// </summary>
        /// <param name="txt">The given unicode string to translate.</param>
        /// <returns>The constructed device-codec string from the unicode representation.</returns>
        public string UnicodeToDeviceCode(string txt)
        {
            // Each character takes two bytes of UTF-16 little-endian, low byte first.
            Int32 len = txt.Length * 2;
            // charArr collects the translated device codes. charArr2 collects the raw characters
            // and is used only when every character was 8-bit.
            byte[] charArr = new byte[len];
            byte[] charArr2 = new byte[len];
            Int32 ctr = 0;
            char c;
            bool only8Bit = true;

            for (Int32 i = 0; i < txt.Length; i++)
            {
                c = txt[i];
                // The raw copy is written before validation, but its slot is kept only when ctr
                // moves on below.
                charArr2[ctr] = (byte)c;
                charArr2[ctr + 1] = (byte)((c >> 8) & 0xFF);
                if (!IsSupportedLatinChar(c))
                {
                    // Characters that are neither Latin nor in the map are left out.
                    if (!IsSupportedSymbol(c)) continue;

                    if (!IsLatinChar(c)) only8Bit = false;

                    // After this, c is a device code at 0xE001 or above, so IsSupportedCmdChar
                    // below tests the code, not the original character.
                    c = (char)m_map[c];
                }

                if (IsSupportedCmdChar(c))
                {
                    charArr[ctr++] = (byte)c;
                    charArr[ctr++] = (byte)((c >> 8) & 0xFF);
                }
            }

            // only 8-bit characters: deliver the characters without symbol translation
            if (only8Bit)
            {
                // ctr only grew for characters that were kept, so both buffers cover the same kept
                // positions.
                return Encoding.Unicode.GetString(charArr2, 0, ctr);
            }

            return Encoding.Unicode.GetString(charArr, 0, ctr);
        }

        /// <summary>
        /// Raises the <c>InvalidChars</c> event; called by the user interface <c>TextBox</c> after checking the characters.
        /// </summary>
        /// <param name="errors">The number of invalid characters.</param>
        /// <param name="msg">The checked text.</param>
        public void SendInvalidChars(Int32 errors, string msg)
        {
            if (InvalidChars != null)
            {
                InvalidChars(errors, msg);
            }
        }
        #endregion public and protected functions
    }
}
