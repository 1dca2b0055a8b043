/*
 * Maps particle feature flag combinations to ready-made layer renderer objects and builds the
 * error text reported when a combination has no renderer. InitRenderers creates a fresh dictionary
 * on each call, with a new renderer instance for each key. The other method only formats text from
 * the flags value and type name it is given. This part of the static partial class holds no
 * fields, so neither method depends on shared state or on any call order between them.
 */
using System;
using System.Collections.Generic;
using Evtero.Particles;

namespace Evtero.Particles.Emotion
{
    public static partial class EmotionParticlesFactory
    {
        /// <summary>
        /// Builds the table by exact flag sets: Dictionary uses the enum's value equality, so a
        /// lookup matches only a key whose bits are identical, and there is no fallback to a key
        /// that merely covers fewer or more bits. Each call allocates a new dictionary and new
        /// renderer objects, so callers that keep the result keep their own instances. The
        /// collection initializer calls Add for each pair, so a key written twice would throw
        /// ArgumentException as soon as this method runs, not at lookup time.
        /// </summary>
        private static Dictionary<ParticlesFlags, LayerRenderer> InitRenderers()
        {
            // The keys are bitwise ORs of ParticlesFlags members, and their order here has no
            // effect on lookup. Adding one flag selects a different renderer rather than extending
            // the same one: Direction|SizeX and Direction|SizeX|Frame are separate keys with
            // separate renderer types. Rotate and RotateByDirection also appear in different keys,
            // and ColorMask and SizeY occur only in some combinations. A request for ColorR|SizeX
            // finds nothing, because no listed key is exactly that set. One key is the named
            // ParticleStructAffectFlagsMask, whose bits are defined elsewhere in the enum, so it
            // can only be matched by a value equal to that whole mask.
            return new Dictionary<ParticlesFlags, LayerRenderer>{{ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1294408()
}, {ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1294336()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1294344()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5439496()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5439560()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1556552()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorB|ParticlesFlags.SizeX, new LayerRenderer1130504()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorA|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5423112()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1507336()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1540168()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1507400()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1245256()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1523720()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1425416()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1409032()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1458184()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5341192()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5505096()
}, {ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1179648()
}, {ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.SizeX, new LayerRenderer1146880()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5488712()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorA|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5373960()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5455880()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorB|ParticlesFlags.SizeX, new LayerRenderer1114120()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorB|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5587016()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorB|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5570568()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5750856()
}, {ParticlesFlags.Direction|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5505032()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5242952()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorA|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5390344()
}, {ParticlesFlags.Direction|ParticlesFlags.SizeX, new LayerRenderer1048584()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5472264()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorG|ParticlesFlags.ColorA|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5406728()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1196040()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5488648()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.SizeX, new LayerRenderer1097736()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.SizeX, new LayerRenderer1146888()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1228872()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5718088()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1245192()
}, {ParticlesFlags.SizeX, new LayerRenderer1048576()
}, {ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5242880()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.SizeY|ParticlesFlags.Frame, new LayerRenderer7848008()
}, {ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1556480()
}, {ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5505024()
}, {ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1441792()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1179656()
}, {ParticlesFlags.Direction|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5242888()
}, {ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5636096()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1179720()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1310792()
}, {ParticlesFlags.Direction|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1310728()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.SizeX, new LayerRenderer1048648()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1441864()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1441800()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5636104()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorG|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1212424()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5701640()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.SizeX, new LayerRenderer1163272()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1278024()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1277960()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorA|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5374024()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1261576()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1540104()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1228808()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1425480()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorA|ParticlesFlags.Rotate, new LayerRenderer442440()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5636168()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorG|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1474568()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1490952()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5685256()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1491016()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX|ParticlesFlags.SizeY, new LayerRenderer3391496()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1409096()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorB|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1392712()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorB|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1376328()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5750792()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5718024()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1556488()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1261640()
}, {ParticlesFlags.ColorA|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5373952()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1359880()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorB|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1392648()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorB|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1376264()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5619784()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorB|ParticlesFlags.SizeX, new LayerRenderer1130568()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1523784()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5685320()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorB|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5308424()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.SizeX, new LayerRenderer1097800()
}, {ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1540096()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5357576()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorG|ParticlesFlags.SizeX, new LayerRenderer1081352()
}, {ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1310720()
}, {ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.Rotate|ParticlesFlags.SizeX, new LayerRenderer1425408()
}, {ParticlesFlags.Direction|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer5603336()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1196104()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorG|ParticlesFlags.ColorA|ParticlesFlags.SizeX, new LayerRenderer1212488()
}, {ParticlesFlags.ColorG|ParticlesFlags.SizeX, new LayerRenderer1081344()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.RotateByDirection|ParticlesFlags.SizeX|ParticlesFlags.SizeY|ParticlesFlags.Frame, new LayerRenderer8110152()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.RotateByDirection|ParticlesFlags.SizeX|ParticlesFlags.Frame|ParticlesFlags.ColorMask, new LayerRenderer14401608()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.Rotate|ParticlesFlags.SizeX|ParticlesFlags.Frame|ParticlesFlags.ColorMask, new LayerRenderer14139464()
}, {ParticlesFlags.ParticleStructAffectFlagsMask, new LayerRenderer16236616()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.RotateByDirection|ParticlesFlags.SizeX|ParticlesFlags.SizeY|ParticlesFlags.Frame|ParticlesFlags.ColorMask, new LayerRenderer16498760()
}, {ParticlesFlags.Direction|ParticlesFlags.Acceleration|ParticlesFlags.ColorR|ParticlesFlags.ColorG|ParticlesFlags.ColorB|ParticlesFlags.ColorA|ParticlesFlags.RotateByDirection|ParticlesFlags.SizeX|ParticlesFlags.Frame, new LayerRenderer6013000()
}
};
        }
        
        /// <summary>
        /// Returns a multi-line message that names the requested particle type and shows the flags
        /// both as enum text and as a raw number, followed by instructions to register that
        /// combination. Lines are joined with \r\n, so the text has Windows-style line breaks on
        /// every platform. It only formats strings and does not look anything up, so it reports
        /// whatever flags and name it receives, including combinations that are in fact present.
        /// </summary>
        static string CreateMissedParticleTypeMessage(ParticlesFlags flags, string typeName)
        {
            // Converts the enum to its underlying integer type so that the interpolation below
            // prints the numeric bit mask rather than the member names. The result is typed as
            // object, and interpolating it calls the integer's own ToString, which gives decimal
            // digits. Showing the number as well lets a reader compare the exact bits, even when
            // the enum text is a list of names or, for a value with no matching name, just the
            // number again.
            var mask = Convert.ChangeType(flags, System.Enum.GetUnderlyingType(typeof (ParticlesFlags)));
            // The same text is used twice in the message, so the flag names and the number appear
            // identically in the description of the missing type and in the instruction line. The
            // single quotes mark where the enum's ToString output begins and ends, since that
            // output can contain commas and spaces.
            var maskString = $"'{flags.ToString()}' (with mask: {mask})";
            // Only the first and fifth pieces have placeholders; the others are constant text
            // joined with +. A null typeName is interpolated as an empty string, so the sentence
            // still forms but has a gap where the name should be. In the file path, each doubled
            // backslash produces one backslash, and \" produces literal quotes around the path.
            // The text asks the reader to add the mask string to that definition file and save it,
            // which matches how the exact-match keys in InitRenderers are listed one by one.
            return $"Pregenerated particle system {typeName} for {maskString} wasn't found." + 
                $"\r\nDue to the performance optimization particle renderer systems are code-generated via T4 mechanism." + 
                $"\r\nThis means that Evtero knows the final list of types of particles that it can render during compilation." + 
                $"\r\nTo add a new system you should create a branch and Pull Request to Evtero. In that branch" + 
                $"\r\nadd {maskString}" + 
                $"\r\nto \"Evtero\\Evtero\\Src\\Particles\\Emotion\\ParticlesFlagsDefinition.t4\" file" + 
                $"\r\nand save it in order to run code generation routine.";
        }
    }
}
