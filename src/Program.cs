/*
 * Entry point that passes the shared DependencyFactory instance and the command-line arguments to
 * the chassis's ServiceProgram.Main and awaits it.
 */
#region Usings

using System.Threading.Tasks;

using Braroro.Elvovia.TC.Libs.MicroserviceChassis;

#endregion

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            await ServiceProgram.Main(DependencyFactory.Instance, args);
        }
    }
}
