/*
 * Holds per-region parsing state: a chain of variable containers that grows and shrinks with
 * nested variable scopes, a parallel stack of the raw variable dictionaries, and a stack of XML
 * nodes that redirects where commands are written inside loops. PushVariables and PopVariables
 * need to be called in matching pairs so the chain and the dictionary stack stay aligned, and the
 * command-node push and pop likewise. ValidOperation can only be switched on, and switching it on
 * propagates up through ParentRegion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace RENRORIX.RENRORIXDownload
{
    using ContentManager.DataModel;
    using Common.DataManagement;
    using Contracts;

    /// <summary>
    /// This class is used to store state information when parsing the deployment.  It 
    /// stores region level information, as well as, variable order and nodes
    /// </summary>
    internal class TranslateParseRegionData
    {
        protected IVariableContainer _VariableContainer;
        protected readonly object _VarLock;
        protected Stack<IDictionary<string, string>> _VariableCollections =
            new Stack<IDictionary<string, string>>();
        readonly Stack<XmlNode> _LoopNodeCollection = new Stack<XmlNode>();

        bool _ValidOperation;
        bool _BkgndAdded;

        #region Properties

        public ScheduledContent ScheduledRegion { get; set; }

        public FormatTemplateRegion RegionFormat { get; set; }

        public TranslateParseRegionData ParentRegion { get; set; }
        #endregion

        #region Functions

        /// <summary>
        /// The region's root container is new, with the caller's container as its parent, so
        /// lookups fall through to outer scopes; varLock is shared by every container created here.
        /// </summary>
        public TranslateParseRegionData(IVariableContainer parent, object varLock)
        {
            _VarLock = varLock;
            _VariableContainer = new VariableContainer(_VarLock) { Parent = parent };
            AddedResendEventsInMain = false;
        }

        public void PushVariables(IDictionary<string, string> variableCollection)
        {
            _VariableCollections.Push(variableCollection);
            // Each push wraps the current container, so inner values shadow outer ones with the
            // same key; a null collection still adds a scope level.
            IVariableContainer newVariableContainer = new VariableContainer(_VarLock) { Parent = _VariableContainer };
            if (variableCollection != null)
            {
                foreach (KeyValuePair<string, string> variable in variableCollection)
                {
                    newVariableContainer.AddorUpdateVariable(variable.Key, variable.Value);
                }
            }

            _VariableContainer = newVariableContainer;
        }

        /// <summary>
        /// The return value reports only the dictionary stack; the container chain moves up one
        /// level on every call. Extra pops therefore reach the constructor's parent container, and
        /// a further pop detaches it and clears its local variables.
        /// </summary>
        public bool PopVariables()
        {
            //pop variable collections
            bool popped = false;
            if (_VariableCollections.Any())
            {
                _VariableCollections.Pop();
                popped = true;
            }

            //pop variables
            if (_VariableContainer != null)
            {
                var parentVariables = _VariableContainer.Parent;
                // The popped container is detached and emptied, so a reference kept from
                // GetVariableContainer no longer sees these or outer values.
                _VariableContainer.Parent = null;
                _VariableContainer.ClearLocalVariables();
                
                _VariableContainer = parentVariables;
            }
            
            return popped;
        }

        public IDictionary<string, string> PeekVariables()
        {
            if (_VariableCollections.Any())
            {
                return _VariableCollections.Peek();
            }
            else
            {
                return null;
            }
        }

        public IVariableContainer GetVariableContainer()
        {
            return _VariableContainer;
        }

        /// <summary>
        /// Null or empty input gives an empty string rather than null; with no container the input
        /// comes back unchanged.
        /// </summary>
        public string ExpandedVariableReplacement(string originalValue)
        {
            if (string.IsNullOrEmpty(originalValue))
                return string.Empty;

            if (_VariableContainer == null)
                return originalValue;

            return _VariableContainer.ExpandedValue(originalValue);
        }


        public bool ValidOperation
        {
            get
            {
                return _ValidOperation;
            }
            set
            {
                //once something is valid we want to make sure something gets saved.  So once this becomes valid
                //we want to make sure all parent regions also get a valid operation
                if (value && !_ValidOperation)
                {
                    _ValidOperation = true;

                    if (ParentRegion != null)
                        ParentRegion.ValidOperation = true;
                }
            }
        }

        public XmlNode RegionNode { get; set; }

        public XmlNode ConstructBlockNode { get; set; }


        public XmlNode MainBlockNode { get; set; }

        /// <summary>
        /// Commands go to the innermost pushed loop node, or to MainBlockNode when none is pushed.
        /// </summary>
        public XmlNode CommandCollectionNode
        {
            get
            {
                if (_LoopNodeCollection.Count == 0)
                    return MainBlockNode;
                else
                    return _LoopNodeCollection.Peek();
            }
        }

        public bool BackgroundImageAdded
        {
            get
            {
                return _BkgndAdded;
            }
            set
            {
                _BkgndAdded = value;
                // Setting true also sets ValidOperation and so marks every parent region; setting
                // false leaves ValidOperation as it was.
                if (value)
                    ValidOperation = true;
            }
        }

        public TimeSpan BackgroundUpdateTime { get; set; }

        public void PushCmdCollectionNode(XmlNode node)
        {
            _LoopNodeCollection.Push(node);
        }

        /// <summary>
        /// Stack.Pop throws InvalidOperationException when nothing was pushed, so calls must match
        /// PushCmdCollectionNode.
        /// </summary>
        public void PopCmdCollectionNode()
        {
            _LoopNodeCollection.Pop();
        }

        public SortedDictionary<string, string> RegionAttributes { get; set; }
        public bool AddedResendEventsInMain { get; set; }
        #endregion

    }


}
