/*
 * Reads the facebook keys from the config handed to the constructor when the container loads the
 * module, and registers one FacebookSettings instance built from them for everything that resolves
 * it.
 */
using System;
using Autofac;
using Facebook.Common;
using Slots.Common.Config;

namespace ZALVETIA.Common.CompositionModules
{
    /// <summary>
    /// Facebook's settings from the dynamic config's facebook section; a platform's module adds
    /// its SDK and the facade over it.
    /// </summary>
    public abstract class FacebookModuleBase : Module
    {
        /// <summary>
        /// Kept from construction and read only in Load, so its values are the ones present when
        /// the container is built.
        /// </summary>
        private readonly IDynamicConfig _dynamicConfig;

        protected FacebookModuleBase(IDynamicConfig dynamicConfig)
        {
            _dynamicConfig = dynamicConfig;
        }

        protected override void Load(ContainerBuilder builder)
        {
            // A missing or null timeout_seconds falls back to 30 seconds; a value of 45 gives 45
            // seconds.
            builder.RegisterInstance(new FacebookSettings(
                _dynamicConfig.GetValueSafe<string>("facebook:app_id"),
                _dynamicConfig.GetValueSafe<string>("facebook:app_namespace"),
                _dynamicConfig.GetValueSafe<string>("facebook:api_version"),
                TimeSpan.FromSeconds(_dynamicConfig.GetValueSafe<int?>("facebook:timeout_seconds") ?? 30),
                _dynamicConfig.GetValueSafe<int>("facebook:friends_limit"),
                _dynamicConfig.GetValueSafe<string>("facebook:client_token"),
                _dynamicConfig.GetValueSafe<bool>("facebook:enforce_session_checking")));
        }
    }
}
