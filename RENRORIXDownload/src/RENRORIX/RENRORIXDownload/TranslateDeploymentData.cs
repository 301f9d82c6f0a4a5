using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Drawing;

namespace RENRORIX.RENRORIXDownload
{
    using ContentManager.DataModel;
    using Common.DataManagement;

    /// <summary>
    /// Turns a deployment into the player's script. The machine's playlist becomes the
    /// PLAYLISTREGION region, which plays its scheduled templates one after the other; each
    /// scheduled template becomes a TEMPLATE region that creates one region per template region,
    /// and each region plays its scheduled contents in a loop. Downloads go to the RESOURCESBLOCK and
    /// FONTSBLOCK, schedules to the QUALIFICATIONS block, variables to the VARIABLESBLOCK.
    /// </summary>
    public class TranslateDeploymentData
    {
        #region Variable Data

        private const string PlaylistRegionName = ScriptTags.DeploymentControlRegion;
        private const string BackgroundItemName = "BACKGROUNDITEM";
        /// <summary>
        /// Used both as a loop count and as a wait duration; either way it sets no limit.
        /// </summary>
        private const string InfiniteCount = "-1";

        private readonly DeploymentData _Data;
        private readonly TranslateDeploymentFonts _Resources = new TranslateDeploymentFonts();
        private readonly TranslateParseData _ParseData = new TranslateParseData();
        /// <summary>
        /// How many times each template has been scheduled so far; the first scheduling gets index
        /// 0.
        /// </summary>
        private readonly Dictionary<Guid, int> _TemplateIndexes = new Dictionary<Guid, int>();
        /// <summary>
        /// Only qualifications that some loop refers to are written, each once, in the order they
        /// were first used.
        /// </summary>
        private readonly List<TranslationQualification> _UsedQualifications = new List<TranslationQualification>();
        private XmlDocument _Script;
        private XmlElement _RegionsBlock;
        private Channel _Machine;

        #endregion

        public TranslateDeploymentData(DeploymentData data)
        {
            _Data = data;
        }

        /// <summary>
        /// Address of the content store's resource handler, used for content with relative URLs.
        /// </summary>
        public string ResourceServer
        {
            get { return _Resources.ResourceServer; }
            set { _Resources.ResourceServer = value; }
        }

        #region Public Functions

        /// <summary>
        /// Builds the script in memory; SaveScript writes it.
        /// </summary>
        public void Translate(bool isZalvatroServicesDeployment, IDictionary<string, string> additionalVariables)
        {
            // The machine from FindMachine is read at once below, so it must not be null.
            if (_Data == null)
                throw new InvalidOperationException("No deployment to translate.");

            _Machine = _Data.FindMachine();
            _Resources.IsZalvatroServicesDeployment = isZalvatroServicesDeployment;
            _Script = new XmlDocument();
            XmlElement root = _Script.CreateElement(ScriptTags.ScriptMainTag);
            _Script.AppendChild(root);

            // Deployment-wide variables come first so that URLs and qualifications can use them.
            var variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Later sources win: machine variables, then the fixed deployment values, then
            // additionalVariables, which can override even those. Names ignore case, so "Foo" and
            // "FOO" are one variable.
            AddVariables(variables, _Machine.Variables);
            variables[ScriptTags.Deploy_Machine] = _Machine.Name ?? string.Empty;
            variables[ScriptTags.Deploy_MachineDeploymentId] = _Machine.DeploymentId ?? string.Empty;
            variables[ScriptTags.Deploy_MachineIsZalvatroDeployment] = isZalvatroServicesDeployment.ToString(CultureInfo.InvariantCulture);
            AddVariables(variables, additionalVariables);
            _ParseData.PushMainVariables(variables);

            // The context is made after the main variables are pushed, so resource and font URLs
            // can refer to them.
            var context = new BasicContextRENRORIX(_ParseData.GetVariableContainer(), _Data, _Machine);
            _Resources.TranslateResourceDataSources(_Machine.Resources, context);
            _Resources.TranslateFontDataSource(_Machine.Fonts, context);

            // CreateRegion appends to this block, so it must exist before the playlist is
            // translated.
            _RegionsBlock = _Script.CreateElement(ScriptTags.RegionSetBlock);
            // This must run before the blocks below are built, because translating fills the
            // qualifications, fonts and resources that those blocks write.
            TranslatePlaylist(_Machine.Playlist);

            // The blocks the parser needs before the regions (qualifications, fonts, resources)
            // are written first.
            root.AppendChild(CreateVariablesBlock(variables));
            root.AppendChild(CreateQualificationsBlock());
            root.AppendChild(CreateFontsBlock());
            root.AppendChild(CreateResourcesBlock());
            root.AppendChild(_RegionsBlock);

            _ParseData.ClearOldRegionList();
        }

        /// <summary>
        /// Writes the translated script; false when there is none or it cannot be written.
        /// </summary>
        public bool SaveScript(string path)
        {
            if (_Script == null || string.IsNullOrEmpty(path))
                return false;
            try
            {
                // A bare file name has no folder; the file is then written relative to the working
                // directory.
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);

                // UTF8Encoding(false) writes no byte order mark.
                var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
                using (XmlWriter writer = XmlWriter.Create(path, settings))
                {
                    _Script.Save(writer);
                }
                return true;
            }
            catch (Exception e)
            {
                AssetManager.Log?.Error($"Could not save the translated script {path}.", e);
                return false;
            }
        }

        /// <summary>
        /// Binds the scheduled items of a freshly read deployment to their contents and templates.
        /// </summary>
        public static void ConfigureScheduledContent(DeploymentData data)
        {
            // A missing deployment or company leaves everything unbound without an error.
            if (data?.Company == null)
                return;
            foreach (Channel channel in data.Company.MachinesAndChannels())
            {
                if (channel.Playlist == null)
                    continue;
                foreach (ScheduledContent scheduled in channel.Playlist.ScheduledItems)
                {
                    scheduled.UpdateReferences(data);
                }
            }
        }

        /// <summary>
        /// An attribute set for a script element; NAME is written first, then FRIENDLYNAME, then
        /// the rest by name.
        /// </summary>
        public static SortedDictionary<string, string> CreateDictionary()
        {
            return new SortedDictionary<string, string>(new AttributeCompare());
        }

        #endregion

        #region Playlist, Templates and Regions

        private void TranslatePlaylist(Playlist playlist)
        {
            // Scheduled templates without a template are dropped. A null playlist gives no
            // templates, a 0 x 0 region and an empty format id.
            var scheduledTemplates = playlist?.ScheduledFormatTemplates.Where(st => st.Template != null).ToList()
                                     ?? new List<ScheduledFormatTemplate>();

            // Width and height are maximised separately: templates of 1920 x 1080 and 1080 x 1920
            // give 1920 x 1920.
            Size size = PlaylistSize(scheduledTemplates);
            var attributes = CreateDictionary();
            attributes[ScriptTags.AttriName] = PlaylistRegionName;
            attributes[ScriptTags.AttriFriendName] = PlaylistRegionName;
            attributes[ScriptTags.AttriFormatGuid] = playlist != null ? playlist.UniqueId.ToString() : Guid.Empty.ToString();
            attributes[ScriptTags.AttriPanelScriptType] = "PLAYLIST";
            attributes[ScriptTags.AttriWidth] = size.Width.ToString(CultureInfo.InvariantCulture);
            attributes[ScriptTags.AttriHeight] = size.Height.ToString(CultureInfo.InvariantCulture);

            XmlElement main;
            XmlElement region = CreateRegion(attributes, null, out main);
            XmlElement templatesLoop = AddLoop(main, InfiniteCount, null, null, null);

            foreach (ScheduledFormatTemplate scheduledTemplate in scheduledTemplates)
            {
                TranslateScheduledTemplate(scheduledTemplate, templatesLoop);
            }
            // The playlist region is the first region, which makes it the script's startup region.
            _RegionsBlock.PrependChild(region);
        }

        private void TranslateScheduledTemplate(ScheduledFormatTemplate scheduledTemplate, XmlElement playlistLoop)
        {
            FormatTemplate template = scheduledTemplate.Template;
            int index;
            // TryGetValue leaves index at 0 the first time; the third scheduling of the same
            // template gets index 2.
            _TemplateIndexes.TryGetValue(template.UniqueId, out index);
            _TemplateIndexes[template.UniqueId] = index + 1;

            TranslationQualification qualification = _ParseData.Qualifications.AddQualification(
                scheduledTemplate.Recurrences?.ToArray(), scheduledTemplate.EffectiveCondition);

            TranslateParseRegionData regionData = _ParseData.PushNewRegion();
            regionData.ScheduledRegion = scheduledTemplate;
            regionData.PushVariables(MergedVariables(template.Variables, scheduledTemplate.Variables));
            // ScriptName reads ScheduledTemplateIndex, so these must be set before any template or
            // region name is made.
            _ParseData.ScheduledTemplate = scheduledTemplate;
            _ParseData.ScheduledTemplateIndex = index;
            _ParseData.TemplateFormat = template;
            // The finally pops the region even if translation throws, so the region stack stays
            // balanced for the next template.
            try
            {
                string templateName = ScriptName(template.UniqueId, scheduledTemplate.UniqueId);
                var attributes = CreateDictionary();
                attributes[ScriptTags.AttriName] = templateName;
                attributes[ScriptTags.AttriFriendName] = template.Name ?? string.Empty;
                attributes[ScriptTags.AttriFormatGuid] = template.UniqueId.ToString();
                attributes[ScriptTags.AttriPanelScriptType] = "TEMPLATE";
                attributes[ScriptTags.AttriWidth] = template.Size.Width.ToString(CultureInfo.InvariantCulture);
                attributes[ScriptTags.AttriHeight] = template.Size.Height.ToString(CultureInfo.InvariantCulture);
                AddColor(attributes, ScriptTags.AttriBkGndColor, template.BackColor);

                var templateVariables = new Dictionary<string, string>
                {
                    { ScriptTags.Deploy_ScheduledTemplateFormat, template.UniqueId.ToString() },
                    { ScriptTags.Deploy_ScheduledTemplateIndex, index.ToString(CultureInfo.InvariantCulture) }
                };
                // The template's merged variables overwrite the two fixed entries if they use the
                // same names.
                AddVariables(templateVariables, regionData.PeekVariables());

                XmlElement main;
                XmlElement templateRegion = CreateRegion(attributes, templateVariables, out main);
                regionData.RegionNode = templateRegion;
                regionData.MainBlockNode = main;

                AddBackground(main, scheduledTemplate, template, template.BackgroundUrl, template.Size);

                string sequenceRegionName = null;
                foreach (ScheduledFormatTemplateRegion scheduledRegion in scheduledTemplate.ScheduledContents.OfType<ScheduledFormatTemplateRegion>())
                {
                    if (scheduledRegion.Region == null)
                        continue;
                    string regionName = TranslateRegion(scheduledRegion);
                    AddCommand(main, ScriptTags.CmdCreateRegion, ScriptTags.AttriName, regionName);
                    // The first translated region is the fallback; a region matching
                    // SequenceRegionId replaces it wherever it comes in the list.
                    if (sequenceRegionName == null || scheduledRegion.Region.UniqueId == template.SequenceRegionId)
                        sequenceRegionName = regionName;
                }
                // The template stays up until the playlist destroys it.
                AddCommand(main, ScriptTags.CmdWait, ScriptTags.AttriDuration, InfiniteCount);

                // In the playlist: show the template until its sequence region has played its
                // contents once, or for the template's duration when it has no region.
                XmlElement templateLoop = AddLoop(playlistLoop, "1", template.UniqueId.ToString(), template.Name, qualification);
                AddCommand(templateLoop, ScriptTags.CmdCreateRegion, ScriptTags.AttriName, templateName);
                if (sequenceRegionName != null)
                {
                    // A region inside a template is addressed as "template name:region name".
                    AddCommand(templateLoop, ScriptTags.CmdWait, ScriptTags.AttriIncident, ScriptTags.ValueRegionDone,
                        ScriptTags.AttriName, templateName + ":" + sequenceRegionName);
                }
                else
                {
                    // The duration is written in milliseconds, so 30 seconds waits "30000".
                    AddCommand(templateLoop, ScriptTags.CmdWait, ScriptTags.AttriDuration, DurationText(template.Duration));
                }
                AddCommand(templateLoop, ScriptTags.CmdDestroyRegion, ScriptTags.AttriName, templateName);
                // Marked valid only after all of the template's playlist commands are written.
                regionData.ValidOperation = true;
            }
            finally
            {
                // Pops the region pushed for this template, whether or not translation completed.
                _ParseData.PopRegion();
            }
        }

        /// <summary>
        /// Writes the region of one template region and returns its script name.
        /// </summary>
        private string TranslateRegion(ScheduledFormatTemplateRegion scheduledRegion)
        {
            FormatTemplateRegion formatRegion = scheduledRegion.Region;
            TranslateParseRegionData regionData = _ParseData.PushNewRegion();
            regionData.ScheduledRegion = scheduledRegion;
            regionData.RegionFormat = formatRegion;
            regionData.PushVariables(MergedVariables(formatRegion.Variables, scheduledRegion.Variables));
            try
            {
                string regionName = ScriptName(formatRegion.UniqueId, scheduledRegion.UniqueId);
                var attributes = CreateDictionary();
                attributes[ScriptTags.AttriName] = regionName;
                attributes[ScriptTags.AttriFriendName] = formatRegion.Name ?? string.Empty;
                attributes[ScriptTags.AttriFormatGuid] = formatRegion.UniqueId.ToString();
                attributes[ScriptTags.AttriPanelScriptType] = "REGION";
                attributes[ScriptTags.AttriLeft] = formatRegion.X.ToString(CultureInfo.InvariantCulture);
                attributes[ScriptTags.AttriTop] = formatRegion.Y.ToString(CultureInfo.InvariantCulture);
                attributes[ScriptTags.AttriWidth] = formatRegion.Size.Width.ToString(CultureInfo.InvariantCulture);
                attributes[ScriptTags.AttriHeight] = formatRegion.Size.Height.ToString(CultureInfo.InvariantCulture);
                AddColor(attributes, ScriptTags.AttriBkGndColor, formatRegion.BackColor);
                if (formatRegion.ScrollsText)
                    attributes[ScriptTags.AttriScrollText] = ScriptTags.ValueTrue;

                XmlElement main;
                XmlElement region = CreateRegion(attributes, null, out main);
                regionData.RegionNode = region;
                regionData.MainBlockNode = main;

                // The contents play in turn for ever; each pass ends with REGIONDONE so that the
                // template knows the region has played everything once.
                XmlElement contentLoop = AddLoop(main, InfiniteCount, null, null, null);
                // Contents are added inside this loop until it is popped; REGIONDONE is appended
                // afterwards, so it stays the loop's last command.
                regionData.PushCmdCollectionNode(contentLoop);
                foreach (ScheduledContent scheduledContent in scheduledRegion.ScheduledContents)
                {
                    TranslateScheduledContent(scheduledContent, regionData, formatRegion.Size);
                }
                regionData.PopCmdCollectionNode();
                contentLoop.AppendChild(_Script.CreateElement(ScriptTags.CmdRegionDone));
                return regionName;
            }
            finally
            {
                _ParseData.PopRegion();
            }
        }

        #endregion

        #region Contents

        private void TranslateScheduledContent(ScheduledContent scheduledContent, TranslateParseRegionData regionData, Size regionSize)
        {
            Content content = scheduledContent.Content;
            TranslationQualification qualification = ContentQualification(scheduledContent);
            // Called for every scheduled content, including containers and content later left out.
            _Resources.TranslateNextItem();

            // A container (a category or a playlist of contents) plays its children in its own loop.
            if (content == null || content.IsContainerForScheduledItems || scheduledContent.ScheduledContents.Any())
            {
                if (!scheduledContent.ScheduledContents.Any())
                {
                    AssetManager.Log?.Warn($"Scheduled content {scheduledContent.UniqueId} has no content and is left out of the script.");
                    return;
                }
                // The group loop is keyed by the scheduled item's content id, because the content
                // itself may be null.
                XmlElement groupLoop = AddLoop(regionData.CommandCollectionNode, "1", scheduledContent.ContentUniqueId.ToString(),
                    content?.Name, qualification);
                regionData.PushCmdCollectionNode(groupLoop);
                foreach (ScheduledContent child in scheduledContent.ScheduledContents)
                {
                    TranslateScheduledContent(child, regionData, regionSize);
                }
                regionData.PopCmdCollectionNode();
                return;
            }

            // Pushed for every leaf content and popped in the finally, including on the early
            // return for content without a script item.
            regionData.PushVariables(MergedVariables(content.Variables, scheduledContent.Variables));
            try
            {
                var context = new BasicContextRENRORIX(regionData.GetVariableContainer(), _Data, _Machine);
                var attributes = CreateDictionary();
                if (!TranslateContentAttributes(scheduledContent, content, context, attributes))
                {
                    AssetManager.Log?.Warn($"Content \"{content.Name}\" of type {content.GetType().Name} has no script item and is left out of the script.");
                    return;
                }

                // The item is named by its content id, so the same content scheduled twice shares
                // a name. Each loop destroys its item before the next loop creates one.
                string itemName = content.UniqueId.ToString();
                attributes[ScriptTags.AttriName] = itemName;
                attributes[ScriptTags.AttriFriendName] = content.Name ?? string.Empty;
                attributes[ScriptTags.AttriFormatGuid] = content.UniqueId.ToString();
                attributes[ScriptTags.AttriScheduledContent] = scheduledContent.UniqueId.ToString();
                attributes[ScriptTags.AttriLeft] = "0";
                attributes[ScriptTags.AttriTop] = "0";
                attributes[ScriptTags.AttriWidth] = regionSize.Width.ToString(CultureInfo.InvariantCulture);
                attributes[ScriptTags.AttriHeight] = regionSize.Height.ToString(CultureInfo.InvariantCulture);
                if (content is ImageContent)
                {
                    // An image zooms, turns and pans about its origin (ZoomTo, RotateTo, PanTo):
                    // its middle, which LEFT and TOP then place.
                    attributes[ScriptTags.AttriOriginX] = attributes[ScriptTags.AttriLeft] = (regionSize.Width / 2).ToString(CultureInfo.InvariantCulture);
                    // Halved with integer division, so an odd size rounds down: a height of 1081
                    // gives 540.
                    attributes[ScriptTags.AttriOriginY] = attributes[ScriptTags.AttriTop] = (regionSize.Height / 2).ToString(CultureInfo.InvariantCulture);
                }
                // A zero or negative duration writes no DURATION, leaving the item to end by
                // itself.
                if (content.Duration > TimeSpan.Zero)
                    attributes[ScriptTags.AttriDuration] = DurationText(content.Duration);
                if (!string.IsNullOrEmpty(content.DurationVariableName))
                    attributes[ScriptTags.AttriDurationVar] = content.DurationVariableName;
                if (content.UseExactDuration)
                    attributes[ScriptTags.AttriExactDuration] = ScriptTags.ValueTrue;
                if (content.IsLogged)
                    attributes[ScriptTags.AttriLogPlay] = ScriptTags.ValueTrue;
                if (!string.IsNullOrEmpty(scheduledContent.ClickBehaviors?.InnerContent))
                    attributes[ScriptTags.AttriClickBehaviors] = scheduledContent.ClickBehaviors.InnerContent;
                if (!string.IsNullOrEmpty(scheduledContent.TriggeredBehaviors?.InnerContent))
                    attributes["TRIGGEREDBEHAVIORS"] = scheduledContent.TriggeredBehaviors.InnerContent;

                // Runs once per pass of the region loop. A null qualification adds no
                // QUALIFICATION attribute.
                XmlElement contentLoop = AddLoop(regionData.CommandCollectionNode, "1", content.UniqueId.ToString(), content.Name, qualification);
                contentLoop.AppendChild(CreateElement(ScriptTags.CmdCreateItem, attributes));
                // Play behaviours run when an alter sets them, so they follow the creation.
                if (!string.IsNullOrEmpty(scheduledContent.PlayBehaviors?.InnerContent))
                    AddCommand(contentLoop, ScriptTags.CmdAlterItem, ScriptTags.AttriName, itemName,
                        ScriptTags.AttriPlayBehaviors, scheduledContent.PlayBehaviors.InnerContent);
                // Without a duration a wait on an item ends at once; -1 waits for the item alone.
                AddCommand(contentLoop, ScriptTags.CmdWait, ScriptTags.AttriIncident, ScriptTags.ValueItemDone,
                    ScriptTags.AttriName, itemName, ScriptTags.AttriDuration, InfiniteCount);
                // The item is destroyed only after the wait, so the next content's creation
                // follows its removal.
                AddCommand(contentLoop, ScriptTags.CmdDestroyItem, ScriptTags.AttriName, itemName);
                regionData.ValidOperation = true;
            }
            finally
            {
                regionData.PopVariables();
            }
        }

        /// <summary>
        /// Fills the item type and the type's own attributes; false for content that has no
        /// script item.
        /// </summary>
        private bool TranslateContentAttributes(ScheduledContent scheduledContent, Content content, BasicContext context,
            SortedDictionary<string, string> attributes)
        {
            if (content is ImageContent image)
            {
                attributes[ScriptTags.AttriContentType] = ScriptTags.ItemTypeImage;
                attributes[ScriptTags.AttriFileName] = ResourceName(scheduledContent, image, image.DynamicUrl, context, Contracts.RetrievalType.Unknown);
                attributes[ScriptTags.AttriScaleMode] = image.ScaleModeString;
                AddColor(attributes, ScriptTags.AttriBkGndColor, image.BackColor);
            }
            else if (content is TextContent text)
            {
                attributes[ScriptTags.AttriContentType] = ScriptTags.ItemTypeText;
                // A text URL with a path takes precedence over inline text; inline null text is
                // written as empty.
                if (!string.IsNullOrEmpty(text.TextUrl?.Path))
                    attributes[ScriptTags.AttriFileName] = ResourceName(scheduledContent, text, text.TextUrl, context, Contracts.RetrievalType.Unknown);
                else
                    attributes[ScriptTags.AttriText] = text.Text ?? string.Empty;
                if (text.IsMarkup)
                    attributes[ScriptTags.AttriIsMarkupText] = ScriptTags.ValueTrue;
                AddTextFormat(attributes, text.TextFormat);
                AddColor(attributes, ScriptTags.AttriBkGndColor, text.BackColor);
            }
            else if (content is VideoContent video)
            {
                attributes[ScriptTags.AttriContentType] = ScriptTags.ItemTypeMovieFile;
                attributes[ScriptTags.AttriFileName] = ResourceName(scheduledContent, video, video.DynamicUrl, context, Contracts.RetrievalType.Deployed);
                if (video.AudioMuted)
                    attributes[ScriptTags.AttriMute] = ScriptTags.ValueTrue;
                // A loop count of 0 or 1 writes no repeat count.
                if (video.LoopTimes > 1)
                    attributes[ScriptTags.AttriRepeatCnt] = video.LoopTimes.ToString(CultureInfo.InvariantCulture);
            }
            else if (content is HtmlContent html)
            {
                attributes[ScriptTags.AttriContentType] = ScriptTags.ItemTypeHtml;
                attributes[ScriptTags.AttriUrl] = TranslateDeploymentResources.GetHttpPath(html.DynamicUrl, context);
                // The flags are written as "True" or "False".
                attributes[ScriptTags.AttriAllowPopups] = html.AllowPopups.ToString(CultureInfo.InvariantCulture);
                attributes[ScriptTags.AttriShowScrollbars] = html.ShowScrollBars.ToString(CultureInfo.InvariantCulture);
            }
            else if (content is ContentManager.DataModel.Wayfinding.MapContent map)
            {
                // The map item reads the map from the deployment by its id.
                attributes[ScriptTags.AttriContentType] = ScriptTags.ItemTypeWayFind;
                attributes[ScriptTags.AttriGeneralContent] = map.UniqueId.ToString();
            }
            else
            {
                // Unsupported types return before TranslateAdditionalResources, so their extra
                // resources are not collected either.
                return false;
            }
            _Resources.TranslateAdditionalResources(content, context);
            return true;
        }

        private string ResourceName(ScheduledContent scheduledContent, Content content, DynamicUrl url, BasicContext context,
            Contracts.RetrievalType retrievalType)
        {
            return _Resources.GetUrlFilename(scheduledContent, content, url, context, retrievalType, false);
        }

        /// <summary>
        /// A template background image sits behind the regions for the whole template.
        /// </summary>
        private void AddBackground(XmlElement main, ScheduledContent scheduled, Content content, DynamicUrl url, Size size)
        {
            // Without a background path, no item is added and BackgroundImageAdded is left
            // unchanged.
            if (string.IsNullOrEmpty(url?.Path))
                return;
            var context = new BasicContextRENRORIX(_ParseData.GetVariableContainer(), _Data, _Machine);
            _Resources.TranslateNextItem();
            var attributes = CreateDictionary();
            attributes[ScriptTags.AttriName] = BackgroundItemName;
            attributes[ScriptTags.AttriContentType] = ScriptTags.ItemTypeImage;
            attributes[ScriptTags.AttriFileName] = _Resources.GetUrlFilename(scheduled, content, url, context, Contracts.RetrievalType.Unknown, false);
            attributes[ScriptTags.AttriLeft] = "0";
            attributes[ScriptTags.AttriTop] = "0";
            attributes[ScriptTags.AttriWidth] = size.Width.ToString(CultureInfo.InvariantCulture);
            attributes[ScriptTags.AttriHeight] = size.Height.ToString(CultureInfo.InvariantCulture);
            main.AppendChild(CreateElement(ScriptTags.CmdCreateItem, attributes));
            // RegionData here is the template region pushed by TranslateScheduledTemplate.
            _ParseData.RegionData.BackgroundImageAdded = true;
        }

        /// <summary>
        /// Content with its own schedule gets a qualification; otherwise it plays whenever its
        /// region does.
        /// </summary>
        private TranslationQualification ContentQualification(ScheduledContent scheduledContent)
        {
            Recurrence[] recurrences = scheduledContent.Recurrences?.ToArray();
            // With neither recurrences nor a condition there is no qualification. With a condition
            // alone, a play-always recurrence is paired with it.
            if ((recurrences == null || recurrences.Length == 0) && scheduledContent.Condition == null)
                return null;
            if (recurrences == null || recurrences.Length == 0)
                return _ParseData.Qualifications.AddQualification(new[] { Recurrence.CreatePlayAlways() }, scheduledContent.Condition);
            return _ParseData.Qualifications.AddQualification(recurrences, scheduledContent.Condition);
        }

        private void AddTextFormat(SortedDictionary<string, string> attributes, TextFormat format)
        {
            if (format == null)
                return;
            if (!string.IsNullOrEmpty(format.FamilyName))
                attributes[ScriptTags.AttriFont] = format.FamilyName;
            if (format.SizeInPoints > 0)
                attributes[ScriptTags.AttriFontPointSize] = format.SizeInPoints.ToString(CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(format.WpfWeight))
                attributes[ScriptTags.AttriFontWeight] = format.WpfWeight;
            if (!string.IsNullOrEmpty(format.WpfStyle))
                attributes[ScriptTags.AttriFontStyle] = format.WpfStyle;
            if (!string.IsNullOrEmpty(format.WpfStretch))
                attributes[ScriptTags.AttriFontStretch] = format.WpfStretch;
            if (format.AutoSize)
                attributes[ScriptTags.AttriFontAutoSize] = ScriptTags.ValueTrue;
            if (!string.IsNullOrEmpty(format.VariableName))
                attributes[ScriptTags.AttriTextFormatVariable] = format.VariableName;
            // Always written as the upper-cased enum name, for example Center becomes "CENTER".
            attributes[ScriptTags.AttriFontAlignment] = format.Alignment.ToString().ToUpperInvariant();
            AddColor(attributes, ScriptTags.AttriFontForeGndColor, format.ForeColor);
        }

        #endregion

        #region Script Blocks

        private XmlElement CreateVariablesBlock(IDictionary<string, string> variables)
        {
            XmlElement block = _Script.CreateElement(ScriptTags.VariableSetBlock);
            AddVariableElements(block, variables);
            return block;
        }

        private XmlElement CreateQualificationsBlock()
        {
            XmlElement block = _Script.CreateElement(ScriptTags.QualificationsSetBlock);
            foreach (TranslationQualification qualification in _UsedQualifications)
            {
                var fragment = _Script.CreateDocumentFragment();
                // Each qualification's text is parsed as XML, so it must be a well-formed fragment
                // or an XmlException is thrown.
                fragment.InnerXml = qualification.GetXmlString();
                block.AppendChild(fragment);
            }
            return block;
        }

        private XmlElement CreateFontsBlock()
        {
            XmlElement block = _Script.CreateElement(ScriptTags.FontSetBlock);
            // Entries without a FONT attribute are not written here; the resources block below
            // skips entries that have one.
            foreach (SortedDictionary<string, string> font in _Resources.FontsAttributeCollection.Where(IsFont))
            {
                block.AppendChild(CreateElement(ScriptTags.CmdFont, font));
            }
            return block;
        }

        private XmlElement CreateResourcesBlock()
        {
            XmlElement block = _Script.CreateElement(ScriptTags.ResourceSetBlock);
            foreach (SortedDictionary<string, string> resource in _Resources.ResourceAttributeCollection.Where(r => !IsFont(r)))
            {
                block.AppendChild(CreateElement(ScriptTags.CmdResource, resource));
            }
            return block;
        }

        private static bool IsFont(SortedDictionary<string, string> attributes)
        {
            return attributes.ContainsKey(ScriptTags.AttriFont);
        }

        /// <summary>
        /// Adds a REGION with an empty MAIN block to the regions block.
        /// </summary>
        private XmlElement CreateRegion(SortedDictionary<string, string> attributes, IDictionary<string, string> variables, out XmlElement main)
        {
            XmlElement region = CreateElement(ScriptTags.RegionBlock, attributes);
            // Null or empty variables add no VARIABLES block to the region.
            if (variables != null && variables.Any())
            {
                XmlElement variablesBlock = _Script.CreateElement(ScriptTags.VariableSetBlock);
                AddVariableElements(variablesBlock, variables);
                region.AppendChild(variablesBlock);
            }
            XmlElement blocks = _Script.CreateElement(ScriptTags.ScriptBlockSetBlock);
            main = _Script.CreateElement(ScriptTags.CmdScriptBlock);
            main.SetAttribute(ScriptTags.AttriName, ScriptTags.BlockMain);
            blocks.AppendChild(main);
            region.AppendChild(blocks);
            // Regions are appended as they are created, so a template's region comes before the
            // regions it creates.
            _RegionsBlock.AppendChild(region);
            return region;
        }

        private XmlElement AddLoop(XmlNode parent, string count, string formatGuid, string friendlyName, TranslationQualification qualification)
        {
            XmlElement loop = _Script.CreateElement(ScriptTags.CmdLoop);
            loop.SetAttribute(ScriptTags.AttriCount, count);
            if (!string.IsNullOrEmpty(formatGuid))
                loop.SetAttribute(ScriptTags.AttriFormatGuid, formatGuid);
            if (!string.IsNullOrEmpty(friendlyName))
                loop.SetAttribute(ScriptTags.AttriFriendName, friendlyName);
            if (qualification != null)
            {
                // The loop names its qualification, so the qualification is recorded to be written
                // in the qualifications block.
                loop.SetAttribute(ScriptTags.AttriQualification, qualification.Name);
                if (!_UsedQualifications.Contains(qualification))
                    _UsedQualifications.Add(qualification);
            }
            parent.AppendChild(loop);
            return loop;
        }

        /// <summary>
        /// Adds a command element with attribute name and value pairs.
        /// </summary>
        private void AddCommand(XmlElement parent, string command, params string[] nameValues)
        {
            XmlElement element = _Script.CreateElement(command);
            // A trailing name without a value is ignored.
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                element.SetAttribute(nameValues[i], nameValues[i + 1]);
            }
            parent.AppendChild(element);
        }

        private XmlElement CreateElement(string name, SortedDictionary<string, string> attributes)
        {
            XmlElement element = _Script.CreateElement(name);
            foreach (KeyValuePair<string, string> attribute in attributes)
            {
                // Null values are skipped; empty strings are still written.
                if (attribute.Value != null)
                    element.SetAttribute(attribute.Key, attribute.Value);
            }
            return element;
        }

        private void AddVariableElements(XmlElement block, IDictionary<string, string> variables)
        {
            foreach (KeyValuePair<string, string> variable in variables)
            {
                // Variables with a null or empty name are skipped; a null value is written as
                // empty.
                if (string.IsNullOrEmpty(variable.Key))
                    continue;
                XmlElement element = _Script.CreateElement(ScriptTags.InnerVariable);
                element.SetAttribute(ScriptTags.AttriName, variable.Key);
                element.SetAttribute(ScriptTags.AttriValue, variable.Value ?? string.Empty);
                block.AppendChild(element);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Templates and regions, like the content items, are named by their ids, which the
        /// proof-of-play log reads from an item's region and template. Script regions need unique
        /// names, so a template scheduled again and its regions take the scheduled items' ids.
        /// </summary>
        private string ScriptName(Guid id, Guid scheduledId)
        {
            // The first scheduling of a template uses the format ids; any later scheduling uses
            // the scheduled ids, so its names stay unique.
            return (_ParseData.ScheduledTemplateIndex == 0 ? id : scheduledId).ToString();
        }

        private static Size PlaylistSize(IEnumerable<ScheduledFormatTemplate> templates)
        {
            int width = 0;
            int height = 0;
            foreach (ScheduledFormatTemplate template in templates)
            {
                // Template is never null here because TranslatePlaylist filters out scheduled
                // templates without one.
                width = Math.Max(width, template.Template.Size.Width);
                height = Math.Max(height, template.Template.Size.Height);
            }
            return new Size(width, height);
        }

        private static void AddVariables(IDictionary<string, string> target, IEnumerable<KeyValuePair<string, string>> source)
        {
            if (source == null)
                return;
            foreach (KeyValuePair<string, string> pair in source)
            {
                // Later pairs overwrite earlier ones with the same key; a null key throws from the
                // dictionary.
                target[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// The content's variables overridden by the scheduled item's.
        /// </summary>
        private static IDictionary<string, string> MergedVariables(IDictionary<string, string> contentVariables, IDictionary<string, string> scheduledVariables)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            AddVariables(result, contentVariables);
            AddVariables(result, scheduledVariables);
            return result;
        }

        private static string DurationText(TimeSpan duration)
        {
            // Fractions of a millisecond are truncated: 2.5 seconds gives "2500", 1.9 milliseconds
            // gives "1".
            return ((long)duration.TotalMilliseconds).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Colours are written as the hexadecimal packed value the items read (alpha, blue, green,
        /// red); an empty colour writes nothing.
        /// </summary>
        private static void AddColor(SortedDictionary<string, string> attributes, string name, Color color)
        {
            // Only the default, empty Color is skipped; Color.Transparent is not empty and writes
            // "00FFFFFF".
            if (color.IsEmpty)
                return;
            // Opaque red (A 255, R 255) packs to "FF0000FF"; opaque blue packs to "FFFF0000".
            uint packed = ((uint)color.A << 24) | ((uint)color.B << 16) | ((uint)color.G << 8) | color.R;
            attributes[name] = packed.ToString("X8", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Orders script attributes: NAME, then FRIENDLYNAME, then the others by name.
        /// </summary>
        private class AttributeCompare : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                int rankX = Rank(x);
                int rankY = Rank(y);
                if (rankX != rankY)
                    return rankX.CompareTo(rankY);
                // Ordinal comparison, so names differing only in case are separate keys in the
                // attribute set.
                return string.CompareOrdinal(x, y);
            }

            private static int Rank(string name)
            {
                if (name == ScriptTags.AttriName)
                    return 0;
                if (name == ScriptTags.AttriFriendName)
                    return 1;
                return 2;
            }
        }

        #endregion
    }
}
