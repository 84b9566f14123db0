// Stand-in for the XR Interaction Toolkit (UnityEngine.XR.Interaction.Toolkit): interactables and interactors.
// The host selects through StartManualInteraction and EndManualInteraction, and calls the handlers that a scene
// wires to the toolkit's events with these event args.
using System.Collections.Generic;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class XRBaseInteractable : MonoBehaviour
    {
        public enum MovementType
        {
            VelocityTracking,
            Kinematic,
            Instantaneous
        }

        public List<Collider> colliders = new();

        public List<XRBaseInteractor> interactorsSelecting { get; } = new();
        public XRBaseInteractor selectingInteractor => interactorsSelecting.Count > 0 ? interactorsSelecting[0] : null;
        public bool isSelected => interactorsSelecting.Count > 0;
    }

    public class XRGrabInteractable : XRBaseInteractable
    {
        public MovementType movementType = MovementType.Instantaneous;
    }

    public class XRBaseInteractor : MonoBehaviour
    {
        private XRBaseInteractable _manual;

        public void StartManualInteraction(XRBaseInteractable interactable)
        {
            EndManualInteraction();
            _manual = interactable;
            interactable.interactorsSelecting.Add(this);
        }

        public void EndManualInteraction()
        {
            _manual?.interactorsSelecting.Remove(this);
            _manual = null;
        }
    }

    public class SelectEnterEventArgs
    {
        public XRBaseInteractor interactorObject { get; set; }
    }

    public class SelectExitEventArgs
    {
        public XRBaseInteractor interactorObject { get; set; }
    }

    public class ActivateEventArgs
    {
        public XRBaseInteractor interactor { get; set; }
    }
}
