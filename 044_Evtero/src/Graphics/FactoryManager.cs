/*
 * Caches programs keyed by a type and a 64-bit define mask. ProgramManager packs the pair into a
 * ProgramDescription and asks the base resource manager for it, with ProgramComparer deciding
 * which descriptions are equal. CreateResource builds a program through the factory for the stored
 * device.
 */
using System.Collections.Generic;
using Evtero.Graphics.States;
using Evtero.Threading;
using Evtero.Utils;

namespace Evtero.Graphics {
    public class ProgramComparer : IEqualityComparer<ProgramDescription> {
        public bool Equals(ProgramDescription x, ProgramDescription y) {
            return x.Defines == y.Defines && x.Type == y.Type;
        }

        public int GetHashCode(ProgramDescription obj) {
            // Only the low 32 bits of Defines enter the hash, so masks that differ only in higher
            // bits share a hash, but Equals still tells them apart.
            return (int) obj.Defines ^ obj.Type.GetHashCode();
        }
    }

    public class ProgramManager : AbstractResourceManager<AbstractProgram, ProgramDescription> {
        private readonly IProgramFactory _programFactory;
        public readonly IGraphicsDevice Device;

        public ProgramManager(IMarshaller marshaller, IGraphicsDevice device, IProgramFactory programFactory) : base(
            marshaller, new ProgramComparer()) {
            Device = device;
            _programFactory = programFactory;
        }

        public AbstractProgram GetResource(int type, ulong defines) {
            var key = new ProgramDescription {
                Defines = defines,
                Type = type
            };

            return GetResource(ref key);
        }

        protected override AbstractProgram CreateResource(ref ProgramDescription description) {
            return _programFactory.CreateProgram(Device, description.Type, description.Defines);
        }
    }
}
