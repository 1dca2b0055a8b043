using System.Text.RegularExpressions;
using Autofac;

namespace ZALVETIA.Machines.Minigame
{
    /// <summary>
    /// The machines' mini games, each registered as its own type (MiniGame{id}, made with the bonus's start
    /// parameters and the services its constructor takes), and the host that plays them on a machine's bonus.
    /// </summary>
    public class MiniGamesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterAssemblyTypes(typeof(BonusGameHost).Assembly)
                .Where(t => !t.IsAbstract && typeof(IBonusGamePlugin).IsAssignableFrom(t) && Regex.IsMatch(t.Name, @"^MiniGame\d+$"))
                .ExternallyOwned();
            builder.RegisterType<BonusGameHost>().SingleInstance().AutoActivate();
        }
    }
}
