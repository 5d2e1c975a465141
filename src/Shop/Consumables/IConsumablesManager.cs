/*
 * Contract for consumable tools: each tool has an obtain and an unobtain call, and only the
 * inspector hammer and tickets grenade also have a use call.
 */
namespace Shop.Consumables
{
    public interface IConsumablesManager
    {
        void ObtainXrayGlasses();
        void UnobtainXrayGlasses();
        void ObtainInspectorHammer();
        void UnobtainInspectorHammer();
        void UseInspectorHammer();
        void ObtainTicketsGrenade();
        void UnobtainTicketsGrenade();
        void UseTicketsGrenade();
        void ObtainPerfume();
        void UnobtainPerfume();
        void ObtainMop();
        void UnobtainMop();
        void ObtainWipe();
        void UnobtainWipe();
        void ObtainQuantumTape();
        void UnobtainQuantumTape();
        void ObtainFan();
        void UnobtainFan();
        void ObtainWaterPump();
        void UnobtainWaterPump();
    }
}
