using Slots.Common.Machines;

namespace ZALVETIA.Machines.Shared.ServiceFacade
{
    /// <summary>Makes a machine's request providers; they send through the request facade the game gives it.</summary>
    public interface IMachineRequestProviderFactory
    {
        void SetRequestFacade(IRequestFacade requestFacade);
    }
}
