using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Shared.Slot.Common
{
	/// <summary>
	/// Контроллер регистрации в себя провайдеров условий
	/// </summary>
	public abstract class ConditionProviderComponent : EnvironmentComponent
	{
		/// <summary>
		/// Метод определения провайдеров
		/// </summary>
		/// <param name="provider">Провайдер</param>
		protected abstract void RegisterProviders(IConditionProvider provider);

		/// <summary>
		/// Внедряет компонент среды игры
		/// </summary>
		public override void ProcessEnvironment()
		{
			// A new provider is built on every call, so each call replaces the previous
			// MachineEnvironment.ConditionProvider rather than adding to it.
			ConditionProvider provider = new ConditionProvider();
			// Registration runs before the provider is assigned, so readers of MachineEnvironment
			// only ever get a provider that has already been filled.
			RegisterProviders(provider);
			MachineEnvironment.ConditionProvider = provider;
		}
	}
}
