using Slots.Common.Machines;

namespace ZALVETIA.Machines.Shared.ServiceFacade
{
    /// <summary>
    /// A machine's request providers' factory, as the program hands it to each machine it opens: it
    /// keeps the request facade the machine's game gives it, which the providers send through.
    /// </summary>
    public class MachineRequestProviderFactory : IMachineRequestProviderFactory
    {
        public IRequestFacade RequestFacade { get; private set; }

        public void SetRequestFacade(IRequestFacade requestFacade)
        {
            RequestFacade = requestFacade;
        }
    }
}
