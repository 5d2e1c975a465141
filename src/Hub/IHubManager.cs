/*
 * Hub contract: switches between regular state and a state bound to one interactable object, and
 * exposes the routes.
 */
namespace Hub
{
    public interface IHubManager
    {
        bool IsHubObjectStateActive();
        void ActivateHubObjectState(InteractableHubObject obj);
        void ActivateRegularState();
        InteractableHubObject ActiveHubObject { get; }
        Routes.Route[] Routes { get; }
    }
}
