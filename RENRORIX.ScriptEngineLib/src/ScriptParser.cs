/*
 * Reads an XML script file into the shared ScriptData: script-wide variables, qualifications,
 * definitions, resources, fonts and named regions with their events, blocks, variables and extra
 * attributes. Read loads the file into memory and walks it with one forward-only XmlTextReader
 * held in _XmlScript, which every parse method advances in turn. ParseGenericElement is the common
 * loop: it reads nodes until its starting element closes and hands each element to a callback,
 * which either consumes that element's subtree and continues or halts after one statement. Block
 * elements become instructions through InstructionFactory, and their lists are unpacked into
 * ScriptData or a ScriptRegion; definitions and qualifications must appear before the instructions
 * that refer to them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using log4net;
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib
{
    public class ScriptParser
    {
        /// <summary>
        /// Two-state switch for ParseMainElements: every element is ignored until one named SCRIPT
        /// (in any case) is seen, after which elements are dispatched as script sections.
        /// </summary>
        private enum ScriptParseLocation
        {
            OutsideScript = 0x0000,
            InsideScript = 0x0001,
        }

        private readonly ILog _Log;
        public ILog Log => _Log;
        /// <summary>
        /// Definitions from DEFINITIONSBLOCK, keyed by DefineName as given, with the default
        /// case-sensitive comparer. ParseElementAttributes looks entries up with an upper-cased
        /// key, so a definition is found only when its stored name equals the upper-cased
        /// reference. Entries are kept between Read calls, so a repeated name makes Add throw.
        /// </summary>
        private readonly Dictionary<string, ScriptInstruction> _DefinitionList;
        private readonly IVariableContainerFactory _VariableFactory;
        private readonly IQualificationFactory _QualificationFactory;
        private readonly IAssetDownloadManager _DownloadMgr;
        private readonly IFontContainer _FontContainer;
        /// <summary>
        /// The single reader shared by all parse methods; each method continues from wherever the
        /// previous one left it, so calls follow document order. It is set in Read and closed and
        /// cleared in Read's finally block, or earlier by ParseScriptBlocks on error.
        /// </summary>
        private XmlTextReader _XmlScript;
        private ScriptParseLocation _ParseLocation;
        /// <summary>
        /// Receives everything parsed. Read replaces ScriptWideVariables and the file name but does
        /// not itself clear the collections, so reading twice with one parser adds to the earlier
        /// results.
        /// </summary>
        public readonly ScriptData _ScriptData = new ScriptData();

        public ScriptParser(IVariableContainerFactory variableFactory, IQualificationFactory qualificationFactory, ILog log,
            IAssetDownloadManager downloadMgr, IFontContainer fontContainer)
        {

            _VariableFactory = variableFactory;
            _FontContainer = fontContainer;
            _QualificationFactory = qualificationFactory;
            _Log = log;
            _DownloadMgr = downloadMgr;
            _DefinitionList = new Dictionary<string, ScriptInstruction>();
        }

        #region Public Methods
        /// <summary>
        /// Result codes returned by Read, and by ParseScriptStatement for a single element.
        /// </summary>
        public const int ReadFail = -1;
        public const int ReadSUCCESS = 0;
        public const int ReadPartialSUCCESS = 1;
        /// <summary>
        /// Returns ReadSUCCESS once the XML walk runs, even if sections failed, because
        /// ParseGenericElement logs and absorbs parse exceptions, including those for malformed XML
        /// raised while reading. ReadFail is returned for a null, empty or missing path, when
        /// ReadScriptFile yields no stream, or when the reader starts at EOF.
        /// </summary>
        public int Read(string filename)
        {
            int ret = ReadFail;
            try
            {
                _ScriptData.ScriptFileName = filename;
                // A fresh script-wide container is created before the path is checked, so a failed
                // Read still leaves an empty container. Without a factory the container stays as
                // ScriptData had it, and HandleResources and HandleFonts still call AddAsset on
                // it.
                if (_VariableFactory != null)
                {
                    _ScriptData.ScriptWideVariables = _VariableFactory.CreateVarContainer();
                }

                if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                {
                    Log?.Info(String.Format("Failed to locate script file: {0}", filename));
                    return ret;
                }

                // The whole file is copied into memory, so the file handle is released before
                // parsing begins.
                MemoryStream xmlFileMemoryStream = ReadScriptFile(filename);

                if (xmlFileMemoryStream != null)
                {
                    _XmlScript = new XmlTextReader(xmlFileMemoryStream);
                    // Clearing the resolver stops the reader from fetching external DTDs or
                    // entities that the script refers to.
                    _XmlScript.XmlResolver = null;
                    Log?.Info(String.Format("Reading script file: {0}", filename));
                    _ParseLocation = ScriptParseLocation.OutsideScript;
                    if (_XmlScript.EOF)
                    {
                        return ret;
                    }

                    // The callback needs no state here, so a placeholder object is passed.
                    // ProcessNextLocation makes the loop read the first node before dispatching,
                    // since a new reader sits before the document.
                    object genericObject = new object();
                    ParseGenericElement(ParseMainElements, ref genericObject, ProcessNextLocation);
                    ret = ReadSUCCESS;
                }
            }
            catch (Exception e)
            {
                Log?.Error(String.Format("Exception Occured reading {0}.", filename), e);
                ret = ReadFail;
            }
            finally
            {
                // Closing here covers every path. The null check is needed because
                // ParseScriptBlocks may already have closed and cleared the reader, and clearing
                // it lets the next Read start with a new one.
                if (_XmlScript != null)
                {
                    _XmlScript.Close();
                    _XmlScript = null;
                }
            }
            // Not reached after the early returns for a missing file or EOF, since those leave
            // from inside the try.
            Log?.Info(String.Format("Done Reading script file: {0}", filename));
            return ret;
        }

        /// <summary>
        /// Copies the file into a MemoryStream positioned at 0, retrying when opening or copying
        /// throws. The loop ends on the first successful copy.
        /// </summary>
        private MemoryStream ReadScriptFile(string filename)
        {
            MemoryStream memory = null;
            // i runs from 0 to 3 inclusive, so there are up to four attempts, with a 500 ms pause
            // after each of the first three failures; the fourth failure is logged with its
            // exception.
            int maxLoop = 3;
            bool gotFile = false;
            for (int i = 0; i <= maxLoop && !gotFile; ++i)
            {
                try
                {
                    // FileShare.Read lets other readers keep the file open during the copy, but
                    // opening fails while another handle has write access, which the retries wait
                    // out.
                    using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // The buffer is allocated at the file's length when opened, so the stream
                        // has exactly that capacity.
                        memory = new MemoryStream(new byte[fileStream.Length]);
                        fileStream.CopyTo(memory);
                        fileStream.Close();
                        // Rewound so the XmlTextReader starts at the first byte.
                        memory.Position = 0;
                    }
                    gotFile = true;
                }
                catch (Exception e)
                {
                    if (i < maxLoop)
                    {
                        Log?.Debug(String.Format("tried to reading script file attempt number: {0}", i));
                        Thread.Sleep(500);
                    }
                    else
                    {
                        Log?.Debug("max attempts reached trying to read script file", e);
                    }
                }
            }
            return memory;
        }

        /// <summary>
        /// Named values for ParseGenericElement's processLocation argument and for the callbacks'
        /// return value. ProcessNextLocation (false) reads to the next node before the first
        /// dispatch, while ProcessCurrentLocation (true) handles the node the reader is already on.
        /// Callbacks return ContinueParsingSiblings (true) to keep looping or HaltParsingSiblings
        /// (false) to stop after the current element.
        /// </summary>
        private bool ProcessNextLocation = false;
        private bool ProcessCurrentLocation = true;
        private bool ContinueParsingSiblings = true;
        private bool HaltParsingSiblings = false;

        /// <summary>
        /// Callback that ParseGenericElement calls for each element node. initialDepth is the depth
        /// recorded when the loop started, parameter carries per-loop state that the callback may
        /// replace, and the result says whether to go on to later siblings.
        /// </summary>
        public delegate bool DelegateElementParse(int initialDepth, ref object parameter);
        /// <summary>
        /// Callback for the top-level walk over the whole document. Each section handler consumes
        /// its own subtree, so when the loop reads on it lands after that section. Empty section
        /// elements are passed over without action because they have nothing to consume.
        /// </summary>
        private bool ParseMainElements(int initialDepth, ref object parameter)
        {
            if (_ParseLocation == ScriptParseLocation.OutsideScript)
            {
                // SCRIPT itself only flips the state; its children are then seen by this same
                // callback as the loop reads into them.
                if (_XmlScript.Name.ToUpperInvariant() == "SCRIPT")
                {
                    _ParseLocation = ScriptParseLocation.InsideScript;
                }
            }
            else if (_ParseLocation == ScriptParseLocation.InsideScript)
            {
                if (_XmlScript.Name.ToUpperInvariant() == "REGIONSBLOCK" &&
                    _XmlScript.IsEmptyElement == false)
                {
                    ParseRegionSet();
                }
                else if (_XmlScript.Name.ToUpperInvariant() == "RESOURCESBLOCK" &&
                    _XmlScript.IsEmptyElement == false)
                {
                    HandleResources();
                }
                else if (_XmlScript.Name.ToUpperInvariant() == "FONTSBLOCK" &&
                    _XmlScript.IsEmptyElement == false)
                {
                    HandleFonts();
                }
                else if (_XmlScript.Name.ToUpperInvariant() == "DEFINITIONSBLOCK" &&
                    _XmlScript.IsEmptyElement == false)
                {
                    HandleDefinitions();
                }
                else if (_XmlScript.Name.ToUpperInvariant() == "VARIABLESBLOCK" &&
                    _XmlScript.IsEmptyElement == false)
                {
                    ParseVariables(_ScriptData.ScriptWideVariables);
                }
                else if (_XmlScript.Name.ToUpperInvariant() == "QUALIFICATIONS" &&
                    _XmlScript.IsEmptyElement == false)
                {
                    ParseQualifications();
                }
                else if (_XmlScript.IsEmptyElement == false)
                {
                    Log.InfoFormat("Invalid {0} section: {1}", "SCRIPT", _XmlScript.Name);
                    _XmlScript.Skip();
                }
            }
            return ContinueParsingSiblings;
        }

        /// <summary>
        /// Every ResourceInstruction goes into ResourcesCollection. When the download manager
        /// builds an asset from its attributes, the asset is registered as a script-wide variable,
        /// and it is queued in ResourceUrls only when EngineDownloadResource is set. Non-resource
        /// items, and a block that parses to another instruction type, are ignored.
        /// </summary>
        private void HandleResources()
        {
            // ProcessCurrentLocation parses the RESOURCESBLOCK element the reader already sits on,
            // so the block element itself becomes the helper instruction whose list is unpacked
            // here.
            ResourceSetParsingHelper resourcehelper = GetInstruction<ResourceSetParsingHelper>(ProcessCurrentLocation);
            if (resourcehelper != null)
            {
                foreach (var item in resourcehelper.ProceduralList)
                {
                    ResourceInstruction resourceInstruction = item as ResourceInstruction;
                    if (resourceInstruction != null)
                    {
                        _ScriptData.ResourcesCollection.Add(resourceInstruction);
                        if (_DownloadMgr != null)
                        {
                            IAssetUrl asset = _DownloadMgr.ParseScriptingAttributes(resourceInstruction.Attributes);
                            if (asset != null)
                            {
                                _ScriptData.ScriptWideVariables.AddAsset(asset);
                                if (resourceInstruction.EngineDownloadResource)
                                {
                                    _ScriptData.ResourceUrls.Add(asset);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow for FONTSBLOCK, but only when a font container exists; without one, fonts are
        /// not even added to FontsCollection. A font whose attributes give an asset is registered
        /// as a variable and handed to the container with its family, weight, style and stretch.
        /// </summary>
        private void HandleFonts()
        {
            FontSetParsingHelper fontHelper = GetInstruction<FontSetParsingHelper>(ProcessCurrentLocation);
            if (fontHelper != null && _FontContainer != null)
            {
                foreach (var item in fontHelper.ProceduralList)
                {
                    FontInstruction fontInstruction = item as FontInstruction;
                    if (fontInstruction != null)
                    {
                        _ScriptData.FontsCollection.Add(fontInstruction);
                        if (_DownloadMgr != null)
                        {
                            IAssetUrl asset = _DownloadMgr.ParseScriptingAttributes(fontInstruction.Attributes);
                            if (asset != null)
                            {
                                _ScriptData.ScriptWideVariables.AddAsset(asset);
                                _FontContainer.AddNewFont(fontInstruction.Family, asset, fontInstruction.Weight, fontInstruction.Style, fontInstruction.Stretch);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores each DefineParsingHelper from DEFINITIONSBLOCK for DefineName expansion in
        /// ParseElementAttributes, which only sees definitions parsed before the element that
        /// refers to them.
        /// </summary>
        private void HandleDefinitions()
        {
            DefineSetParsingHelper defineHelper = GetInstruction<DefineSetParsingHelper>(ProcessCurrentLocation);
            if (defineHelper != null)
            {
                foreach (var item in defineHelper.ProceduralList)
                {
                    DefineParsingHelper define = item as DefineParsingHelper;
                    if (define != null)
                    {
                        // Dictionary.Add throws on a name already present, including one from an
                        // earlier Read. The exception is logged by ParseGenericElement, and the
                        // block's remaining definitions are not stored.
                        _DefinitionList.Add(define.DefineName, define);
                    }
                }
            }
        }

        /// <summary>
        /// Hands the whole QUALIFICATIONS element as outer XML to the factory and stores each
        /// resulting qualification under its invariant upper-cased name. Nothing happens without a
        /// factory. Qualifications must precede the instructions that name them, since
        /// SetInstructionQualification only looks them up at parse time.
        /// </summary>
        private void ParseQualifications()
        {
            try
            {
                if (_QualificationFactory != null)
                {
                    // ReadOuterXml consumes the element, leaving the reader on the node after it.
                    string qualString = _XmlScript.ReadOuterXml();

                    IContentQualificationSet qualSet = _QualificationFactory.GetQualificationSet(qualString);

                    if (qualSet != null && qualSet.Qualifications != null && qualSet.Qualifications.Any())
                    {
                        foreach (IContentQualification qual in qualSet.Qualifications)
                        {
                            _ScriptData.Qualifications.Add(qual.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture), qual);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the factory or from storing a qualification is logged here,
                // and qualifications after the failing one are not added.
                Log.Error(string.Format("Exception Occured parsing qualifications block: {0}", e.Message), e);
            }
        }

        /// <summary>
        /// Files each EventInstruction of the EVENTSBLOCK by EventName: GlobalScope events go into
        /// the region's global map and the rest into its local map. Dictionary.Add throws on a name
        /// repeated within a map; the catch logs it, and later events in the block are then not
        /// added.
        /// </summary>
        private void ParseEvents(ScriptRegion region)
        {
            try
            {
                EventSetParsingHelper eventHelper = GetInstruction<EventSetParsingHelper>(ProcessCurrentLocation);
                if (eventHelper != null)
                {
                    foreach (var item in eventHelper.ProceduralList)
                    {
                        EventInstruction eventcmd = item as EventInstruction;
                        if (eventcmd != null)
                        {
                            if (eventcmd.GlobalScope)
                            {
                                region.GlobalEventList.Add(eventcmd.EventName, eventcmd);
                            }
                            else
                            {
                                region.LocalEventList.Add(eventcmd.EventName, eventcmd);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(String.Format("Exception Occured parsing events block: {0}", e.Message), e);
            }
        }

        private void ParseRegionSet()
        {
            object genericObject = new object();
            ParseGenericElement(ParseRegionElement, ref genericObject, ProcessNextLocation);
        }

        /// <summary>
        /// Only REGION children become regions; any other element is skipped with its subtree. The
        /// instruction is built from the element name and gets its attributes and qualification,
        /// and ParseRegion then reads the children. An instruction that is not a
        /// RegionBlockInstruction is dropped by ParseRegion's null check.
        /// </summary>
        private bool ParseRegionElement(int initialDepth, ref object parameter)
        {
            if (_XmlScript.Name.ToUpperInvariant() == "REGION")
            {
                ScriptInstruction scriptCmd = InstructionFactory.CreateInstruction(_XmlScript.Name, _XmlScript.LineNumber);
                if (scriptCmd != null)
                {
                    ParseElementAttributes(scriptCmd);
                    SetInstructionQualification(scriptCmd);
                }
                ParseRegion(scriptCmd as RegionBlockInstruction);
            }
            else
            {
                _XmlScript.Skip();
            }
            return ContinueParsingSiblings;
        }

        /// <summary>
        /// Builds a ScriptRegion around the REGION instruction, registers it by name, then walks
        /// its children with ParseRegionElements. A region whose name is already taken is logged
        /// and not parsed further, and the first region with that name is kept. A nameless region
        /// is logged and skipped with its subtree.
        /// </summary>
        private void ParseRegion(RegionBlockInstruction rb)
        {
            try
            {
                if (rb == null)
                    return;

                ScriptRegion rgn = new ScriptRegion();

                rgn.RegionInitializeInstruction = rb;

                if (!string.IsNullOrEmpty(rb.Name))
                {
                    try
                    {
                        if (!_ScriptData.RegionCollection.TryAdd(rb.Name, rgn))
                        {
                            Log.Error(String.Format("Script Error:  Multiple regions are not allowed to have the same name, {0}.", rb.Name));
                            return;
                        }

                        // Count is 1 only right after the first region is added, so the first
                        // uniquely named region in document order becomes the startup region.
                        // Example: regions A, A, B give startup A, and B is added as the second
                        // region.
                        if (_ScriptData.RegionCollection.Count == 1)
                        {
                            _ScriptData.StartupRegionName = rb.Name;
                        }
                    }
                    catch (Exception)
                    {
                        Log.Error(String.Format("Script Error:  Multiple regions are not allowed to have the same name, {0}.", rb.Name));
                        return;
                    }
                }
                else
                {
                    Log.Error("All script regions must have a unique name.");
                    _XmlScript.Skip();
                    return;
                }

                // The region travels as the loop parameter, so each child handler can fill it.
                object genericObject = rgn;
                ParseGenericElement(ParseRegionElements, ref genericObject, ProcessNextLocation);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Exception Occured parsing region: {0}", e.Message), e);
            }
        }

        /// <summary>
        /// Acts only on elements at initialDepth, the depth the region loop recorded at its start.
        /// Nodes at other depths, such as those nested inside unrecognised children, are passed
        /// over as the loop reads through them.
        /// </summary>
        private bool ParseRegionElements(int initialDepth, ref object genericObject)
        {
            ScriptRegion rgn = genericObject as ScriptRegion;

            if (_XmlScript.Depth == initialDepth)
            {
                if (_XmlScript.Name.ToUpperInvariant() == "EVENTSBLOCK" &&
                   _XmlScript.IsEmptyElement == false)
                {
                    ParseEvents(rgn);
                }
                else if (_XmlScript.Name.ToUpperInvariant() == "SCRIPTBLOCKS" &&
                   _XmlScript.IsEmptyElement == false)
                {
                    ParseScriptBlocks(rgn);
                }
                else if (_XmlScript.Name.ToUpperInvariant() == "VARIABLESBLOCK" &&
                    _XmlScript.IsEmptyElement == false)
                {
                    // The region's variable container is created on first use. Without a factory
                    // it stays null, and the entries are read but not stored.
                    if (rgn != null && rgn.Variables == null && _VariableFactory != null)
                    {
                        rgn.Variables = _VariableFactory.CreateVarContainer();
                    }
                    if (rgn != null)
                    {
                        ParseVariables(rgn.Variables);
                    }

                }
                else if (_XmlScript.Name.ToUpperInvariant() == "ATTRIBUTESBLOCK" &&
                   _XmlScript.IsEmptyElement == false)
                {
                    ParseAdditionalAttributes(rgn);
                }
            }
            return ContinueParsingSiblings;
        }

        /// <summary>
        /// Collects named BlockInstructions from SCRIPTBLOCKS into the region's procedural list in
        /// document order; blocks with an empty name are left out.
        /// </summary>
        private void ParseScriptBlocks(ScriptRegion rgn)
        {
            try
            {
                BlockSetParsingHelper blockHelper = GetInstruction<BlockSetParsingHelper>(ProcessCurrentLocation);
                if (blockHelper != null)
                {
                    foreach (var item in blockHelper.ProceduralList)
                    {
                        BlockInstruction block = item as BlockInstruction;
                        if (block != null)
                        {
                            if (!string.IsNullOrEmpty(block.BlockName))
                            {
                                try
                                {
                                    rgn.ProceduralCmdList.Add(block);
                                }
                                catch (Exception)
                                {
                                    string message = String.Format("Script Error:  Duplicate Block with name {0} is not allowed.", block.BlockName);
                                    Log.Error(message);
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(String.Format("Exception Occured parsing script blocks: {0}", e.Message), e);
                // On failure the shared reader is closed and cleared; Read's finally block checks
                // for null before closing it.
                if (_XmlScript != null)
                {
                    _XmlScript.Close();
                    _XmlScript = null;
                }
            }
        }

        /// <summary>
        /// Walks the children of a VARIABLESBLOCK into the given container, which may be null.
        /// </summary>
        private void ParseVariables(IVariableContainer variables)
        {
            object genericObject = variables;
            ParseGenericElement(ParseVarsElement, ref genericObject, ProcessNextLocation);
        }

        private bool ParseVarsElement(int initialDepth, ref object parameter)
        {
            IVariableContainer variables = parameter as IVariableContainer;

            // Only VARIABLE elements that have attributes are read, which ParseVariableElement
            // requires; anything else is skipped with its subtree.
            if (_XmlScript.HasAttributes && "VARIABLE" == _XmlScript.Name.ToUpperInvariant())
            {
                ParseVariableElement(variables);
            }
            else
            {
                _XmlScript.Skip();
            }
            return ContinueParsingSiblings;
        }

        private void ParseAdditionalAttributes(ScriptRegion rgn)
        {
            object genericObject = rgn;
            ParseGenericElement(ParseAdditionalAttriElements, ref genericObject, ProcessNextLocation);
        }

        /// <summary>
        /// Each child of ATTRIBUTESBLOCK becomes one attribute of the region's REGION instruction.
        /// The key is the upper-cased element name and the value is the child's full outer XML. A
        /// warning is logged only when the value was accepted but the instruction refused the key.
        /// </summary>
        private bool ParseAdditionalAttriElements(int initialDepth, ref object parameter)
        {
            ScriptRegion rgn = parameter as ScriptRegion;

            string key = _XmlScript.Name;
            IScriptAttribute attribute = new ScriptAttribute();

            if (attribute.SetAttribute(key, _XmlScript.ReadOuterXml()) &&
                rgn != null &&
                !rgn.RegionInitializeInstruction.TryAddAttribute(key.ToUpperInvariant(), attribute))
            {
                Log.Warn(string.Format("Could not add attribute from xml element {0}", key));
            }
            return ContinueParsingSiblings;
        }

        /// <summary>
        /// Parses one element into an instruction through ParseStatementElement, which halts after
        /// the first element. processCurrentLocation chooses whether that element is the node the
        /// reader is on or the next one. Returns ReadSUCCESS only when an instruction was produced.
        /// </summary>
        private int ParseScriptStatement(out ScriptInstruction instruction, bool processCurrentLocation)
        {
            object genericObject = new object();
            ParseGenericElement(ParseStatementElement, ref genericObject, processCurrentLocation);

            instruction = genericObject as ScriptInstruction;
            if (instruction != null)
            {
                return ReadSUCCESS;
            }
            return ReadFail;
        }

        /// <summary>
        /// Builds one instruction from the current element. Attributes are read first, then
        /// children according to the instruction's kind, then its qualification, then
        /// AddAttributesDone is called. An element the factory cannot map is skipped and null is
        /// passed back. The loop always halts here, so exactly one element is consumed.
        /// </summary>
        private bool ParseStatementElement(int initialDepth, ref object parameter)
        {
            string elementName = _XmlScript.Name;

            ScriptInstruction scriptCmd = InstructionFactory.CreateInstruction(elementName, _XmlScript.LineNumber);

            if (scriptCmd != null)
            {
                // Captured before the attributes are read, because once the reader moves onto an
                // attribute, IsEmptyElement no longer describes the element.
                bool isEmptyElement = _XmlScript.IsEmptyElement;

                ParseElementAttributes(scriptCmd);

                ParseScriptSubElements(scriptCmd, isEmptyElement);

                SetInstructionQualification(scriptCmd);  //Intent: to be done for all instructions after all attributes and sub elements have been parsed.

                scriptCmd.AddAttributesDone();
            }
            else
            {
                Log.Debug(String.Format("Could not parse node with a a name of {0}.", elementName));
                _XmlScript.Skip();
            }

            parameter = scriptCmd;
            return HaltParsingSiblings;
        }

        /// <summary>
        /// Attaches the qualification named by the instruction if ParseQualifications stored one
        /// under that name. ParseQualifications upper-cases its keys. Otherwise the instruction
        /// keeps whatever Qualifications it had.
        /// </summary>
        private void SetInstructionQualification(ScriptInstruction instruction)
        {
            IContentQualification qual;
            if (!string.IsNullOrEmpty(instruction.QualificationName)
                && (_ScriptData.Qualifications.TryGetValue(instruction.QualificationName, out qual)))
            {
                instruction.Qualifications = qual;
            }
        }

        /// <summary>
        /// Chooses how an element's children are read: as attributes if the instruction accepts
        /// sub-element attributes, otherwise as nested statements if it accepts sub-instructions,
        /// otherwise the subtree is skipped. Empty elements are left alone, so a childless element
        /// does not consume any node after it.
        /// </summary>
        private void ParseScriptSubElements(ScriptInstruction instruction, bool emptyElement)
        {
            if (!emptyElement)
            {
                if (instruction.CanAttachSubElementAttributes())
                {
                    ParseSubElementsAsAttributes(instruction);
                }
                else if (instruction.CanAttachSubInstructions())
                {
                    ParseSubStatements(instruction);
                }
                else
                {
                    _XmlScript.Skip();
                }
            }
        }

        /// <summary>
        /// Copies each attribute of the current element into the instruction under its upper-cased
        /// name. A DEFINENAME attribute on anything other than a definition is not stored itself;
        /// instead every attribute of the named definition is added, and an unknown name adds
        /// nothing. Attributes that ScriptAttribute rejects are only logged at Info. The reader is
        /// left on the last attribute.
        /// </summary>
        private void ParseElementAttributes(ScriptInstruction instruction)
        {
            if (_XmlScript.HasAttributes)
            {
                _XmlScript.MoveToAttribute(0);
                do
                {
                    // In a do-while, continue jumps to the MoveToNextAttribute condition, so
                    // entity references are passed over rather than ending the loop.
                    if (_XmlScript.NodeType == XmlNodeType.EntityReference)
                        continue;

                    IScriptAttribute scriptAttribute = new ScriptAttribute();

                    if (scriptAttribute.SetAttribute(_XmlScript.Name, _XmlScript.Value))
                    {
                        if (!(instruction is DefineParsingHelper) && _XmlScript.Name.ToUpper() == "DEFINENAME")
                        {
                            ScriptInstruction definedInstruction;
                            if (_DefinitionList.TryGetValue(_XmlScript.Value.ToUpper(), out definedInstruction))
                            {
                                foreach (var attributeAttributesfromDefine in definedInstruction.Attributes)
                                {
                                    if (!instruction.TryAddAttribute(attributeAttributesfromDefine.Key,
                                        attributeAttributesfromDefine.Value))
                                    {
                                        Log.Warn(String.Format("Could not add attribute from DefineName {0} - {1}={2}", _XmlScript.Value, attributeAttributesfromDefine.Key, attributeAttributesfromDefine.Value));
                                    }
                                }
                            }
                        }
                        else if (!instruction.TryAddAttribute(_XmlScript.Name.ToUpper(), scriptAttribute))
                        {
                            Log.Warn(String.Format("Could not add attribute for {0} - {1}={2}", _XmlScript.NodeType, _XmlScript.Name, _XmlScript.Value));
                        }
                    }
                    else
                    {
                        Log.InfoFormat("{0} - {1}={2}", _XmlScript.NodeType, _XmlScript.Name, _XmlScript.Value);
                    }
                } while (_XmlScript.MoveToNextAttribute());
            }
        }

        private void ParseSubElementsAsAttributes(ScriptInstruction scriptcommand)
        {
            if (scriptcommand == null)
            {
                return;
            }

            object genericObject = scriptcommand;
            ParseGenericElement(ParseSubElementsAsAttribute, ref genericObject, ProcessNextLocation);
        }

        /// <summary>
        /// VARIABLE children with attributes go into the instruction's own variable container,
        /// which is created on first use when a factory exists. Every other child becomes an
        /// attribute keyed by its upper-cased element name, with the child's full outer XML as its
        /// value.
        /// </summary>
        private bool ParseSubElementsAsAttribute(int initialDepth, ref object parameter)
        {
            ScriptInstruction scriptcommand = parameter as ScriptInstruction;
            if (scriptcommand == null)
            {
                return ContinueParsingSiblings;
            }

            if (_XmlScript.HasAttributes && "VARIABLE" == _XmlScript.Name.ToUpperInvariant())
            {
                if (scriptcommand.Variables == null && _VariableFactory != null)
                {
                    scriptcommand.Variables = _VariableFactory.CreateVarContainer();
                }
                ParseVariableElement(scriptcommand.Variables);
            }
            else
            {
                string key = _XmlScript.Name;
                IScriptAttribute attribute = new ScriptAttribute();

                if (attribute.SetAttribute(key, _XmlScript.ReadOuterXml()) &&
                    !scriptcommand.TryAddAttribute(key.ToUpperInvariant(), attribute))
                {
                    Log.Warn(string.Format("Could not add attribute from xml element {0}", key));
                }
            }
            return ContinueParsingSiblings;
        }

        /// <summary>
        /// Reads the NAME and VALUE attributes, matched after upper-casing, from the current
        /// element and stores the pair under the upper-cased name. The reader must be on an element
        /// with at least one attribute, since MoveToAttribute(0) throws otherwise. An empty value
        /// is stored, but a missing value or an empty name is not; for example, &lt;Variable
        /// name="count" value=""/&gt; stores COUNT as an empty string.
        /// </summary>
        private void ParseVariableElement(IVariableContainer variables)
        {
            string name = null;
            string value = null;

            _XmlScript.MoveToAttribute(0);
            do
            {
                if (_XmlScript.NodeType == XmlNodeType.EntityReference)
                    continue;

                if ("NAME" == _XmlScript.Name.ToUpper())
                {
                    name = _XmlScript.Value;
                }
                else if ("VALUE" == _XmlScript.Name.ToUpper())
                {
                    value = _XmlScript.Value;
                }
            }
            while (_XmlScript.MoveToNextAttribute());

            if (!string.IsNullOrEmpty(name) && (value != null) && variables != null)
            {
                variables.AddorUpdateVariable(name.ToUpper(), value);
            }
        }

        private void ParseSubStatements(ScriptInstruction parentInstruction)
        {
            object genericObject = parentInstruction;
            ParseGenericElement(ParseSubStatementElements, ref genericObject, ProcessNextLocation);
        }

        /// <summary>
        /// Each child element is parsed in place as a full statement, recursing through
        /// ParseStatementElement for its own children. Children are attached only when the parent
        /// is a ContainerInstruction; under any other parent they are parsed and then discarded.
        /// </summary>
        private bool ParseSubStatementElements(int initialDepth, ref object parameter)
        {
            ScriptInstruction parentInstruction = parameter as ScriptInstruction;
            ScriptInstruction childInstruction;

            if (ParseScriptStatement(out childInstruction, ProcessCurrentLocation) != ReadFail && childInstruction != null)
            {
                ContainerInstruction container = parentInstruction as ContainerInstruction;
                if (container != null)
                {
                    container.AddInstruction(childInstruction);
                }
            }
            else
            {
                // Reached only when the statement's parse threw, as an unknown name still gives an
                // UnknownInstruction; the node where that parse stopped is skipped.
                _XmlScript.Skip();
            }
            return ContinueParsingSiblings;
        }

        /// <summary>
        /// Parses the element at the chosen location and returns it as T, or null when parsing
        /// failed or produced a different instruction type.
        /// </summary>
        private T GetInstruction<T>(bool processCurrentLocation) where T : ScriptInstruction
        {
            ScriptInstruction scriptInstruction;
            T returnValues = default(T);

            if (ParseScriptStatement(out scriptInstruction, processCurrentLocation) != ReadFail)
            {
                returnValues = scriptInstruction as T;
            }
            return returnValues;
        }

        /// <summary>
        /// The walk that every parser in this class builds on. It records the start depth and name,
        /// optionally reads once, and then passes each element node to the callback. The loop ends
        /// when the callback halts, on the end tag matching the start element at the start depth,
        /// when the reader rises above the start depth, or at end of input. A callback's exception
        /// is logged for that element and the walk goes on, while a read exception ends this walk
        /// and is logged here.
        /// </summary>
        private void ParseGenericElement(DelegateElementParse method, ref object parameter, bool processLocation)
        {
            try
            {
                int initialDepth = _XmlScript.Depth;
                string initialName = _XmlScript.Name;

                // With ProcessNextLocation the reader first moves off the start node, so the start
                // element itself is not dispatched; at end of input the method returns at once.
                if (processLocation == ProcessNextLocation && !_XmlScript.Read())
                {
                    return;
                }
                do
                {
                    XmlNodeType nodeType = _XmlScript.NodeType;
                    switch (nodeType)
                    {
                        case XmlNodeType.Element:
                            string elementName = _XmlScript.Name;
                            try
                            {
                                if (method(initialDepth, ref parameter) == HaltParsingSiblings)
                                {
                                    return;
                                }
                            }
                            catch (Exception ee)
                            {
                                Log.Error(String.Format("IOException Occured generic parsing element {0}", elementName), ee);
                            }
                            break;

                        case XmlNodeType.EndElement:
                            // The name is compared ignoring case, matching the case-insensitive
                            // checks the callbacks make on element names.
                            if (_XmlScript.Depth == initialDepth && _XmlScript.Name.Equals(initialName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                return;
                            }
                            break;
                    }

                    // Returns once the reader has moved above the start depth, which ends the walk
                    // even when the closing tag itself was never the current node.
                    if (_XmlScript.Depth < initialDepth)
                        return;

                } while (_XmlScript.Read());
            }
            catch (IOException e)
            {
                Log.Error(String.Format("IOException Occured generic parsing: {0}", e.Message), e);
            }
            catch (Exception e)
            {
                Log.Error(String.Format("Exception Occured generic parsing: {0}", e.Message), e);
            }
        }
        #endregion
    }
}
