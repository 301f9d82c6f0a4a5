/*
 * Adapts the shared shim helper for live-data receiver components. It passes the creation data's
 * script handler, the current content's label and the scheduled in and out transitions on to the
 * component. Each setter casts GetComponent() to LiveDataReceiverComponent and does nothing for
 * any other component type. SetTransitions looks up the scheduled entry for a content through the
 * creation data and, when it finds one, works out which transition XML to push. A missing
 * out-transition reuses the in-transition and flags the out side as a copy.
 */
using AlvoNo.Rss;
using System.Collections.Concurrent;
using ContentManager.DataModel;
using Common;
using RENRORIX.Contracts;

namespace AlvoNo.LiveData {
    internal class LiveShimHelper : ShimHelper {
        public LiveShimHelper(IMCPGameComponent component, ComponentCreationData creationdata, FreeFormItemData data)
            : base(component, creationdata, data) {
            // Only a LiveDataReceiverComponent takes the script handler; other components are left
            // as they are.
            LiveDataReceiverComponent ldc = component as LiveDataReceiverComponent;
            if (ldc != null) {
                ldc.ScriptHandler = _CreationData.LiveDataComponent.ScriptHandler;
            }
        }

        public override void InitializeContentBasedShim(Content content) {

            var ldc = GetComponent() as AlvoNo.LiveDataReceiverComponent;

            if(content != null){
                if(ldc != null)
                    ldc.Label = content.Label;
            
                SetNewLabelSet(content.Label);
                // The duration is only worked out when there is content; the null branch below
                // only clears the labels.
                DetermineContentBasedDuration(content);
            }
            else {
                // Null content clears both the label set and the component's own label.
                SetNewLabelSet(null);
                if(ldc != null)
                    ldc.Label = null;
            }
        }

        private void FindScheduledTransitions(ScheduledContent sc) {
            // Empty strings are the defaults, so with no in-transition both sides are cleared and
            // the copy flag stays false.
            string inTrans = string.Empty;
            string outTrans = string.Empty;
            bool outCopy = false;
            if (sc.InTransition != null) {
                inTrans = sc.InTransition.InnerContent;
                if (sc.OutTransition != null) {
                    outTrans = sc.OutTransition.InnerContent;
                }
                else {
                    // With an in-transition but no out-transition, the out side gets the same XML
                    // and is marked as a copy.
                    outTrans = inTrans;
                    outCopy = true;
                }
            }

            SetInTransition(inTrans);
            SetOutTransition(outTrans);
            SetTransitionOutAsCopy(outCopy);
        }

        public void SetInTransition(string xmlData) {
            LiveDataReceiverComponent ldc = GetComponent() as LiveDataReceiverComponent;
            if(ldc != null){
                ldc.SetInTransition(xmlData);    
            }            
        }
        
        public void SetOutTransition(string xmlData) {
            LiveDataReceiverComponent ldc = GetComponent() as LiveDataReceiverComponent;
            if (ldc != null) {
                ldc.SetOutTransition(xmlData);
            }
        }

        public void SetTransitionOutAsCopy(bool copy) {
            LiveDataReceiverComponent ldc = GetComponent() as LiveDataReceiverComponent;
            if (ldc != null) {
                ldc.TransitionOutIsCopyOfIn = copy;
            }
        }


        public void SetTransitions(Content content){
            // With null creation data no lookup is made, and the component's transitions stay
            // unchanged.
            ScheduledContent sc = _CreationData?.FindScheduledContent(content);
            if(sc != null){
               FindScheduledTransitions(sc);
            }
        }
    }
}
