/*
 * Defines protobuf-net contracts for a coin dozer board update. A message carries a list of added
 * prizes and a list of position snapshots. Each prize has an id and a reward made of a bundle id
 * and a jackpot flag. Each snapshot lists the chips still on the board, each with an id and two
 * double coordinates, and the chips that fell, each pairing a chip with one of three edge values.
 * Every class keeps unmapped fields in its extension object, so they survive a read followed by a
 * rewrite.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace ZALVETIA.Common.Protobuf.CoinDozer
{
    [ProtoContract]
    public class ChipsMovementsInfoProto : IExtensible
    {
        /// <summary>
        /// Holds fields read from the wire that match no ProtoMember in this class.
        /// GetExtensionObject creates it only when createIfMissing is true, so it stays null for
        /// messages that have no unknown fields.
        /// </summary>
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        /// <summary>
        /// The tag numbers, not the property names, identify fields on the wire, so changing 2 or 3
        /// breaks reading of data written earlier. The lists are get-only and initialised here, and
        /// protobuf-net adds decoded items into them, so they are empty rather than null when a
        /// field is absent.
        /// </summary>
        [ProtoMember(2)] public List<AddedPrizeProto> addedPrizes { get; } = new List<AddedPrizeProto>();
        [ProtoMember(3)] public List<ChipsPositionsProto> chipsPositions { get; } = new List<ChipsPositionsProto>();

        [ProtoContract]
        public class AddedPrizeProto : IExtensible
        {
            private IExtension __pbn__extensionData;
            IExtension IExtensible.GetExtensionObject(bool createIfMissing)
                => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

            [ProtoContract]
            public class ChipRewardProto : IExtensible
            {
                private IExtension __pbn__extensionData;
                IExtension IExtensible.GetExtensionObject(bool createIfMissing)
                    => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

                /// <summary>
                /// When absent from the data, bundleId reads as 0 and jackpot as false, so these
                /// values cannot be told apart from missing ones.
                /// </summary>
                [ProtoMember(1)] public long bundleId { get; set; }
                [ProtoMember(2)] public bool jackpot { get; set; }
            }

            [ProtoMember(1)] public int id { get; set; }
            /// <summary>
            /// No instance is created here, so reward can be null after deserialisation if the
            /// sender omitted it.
            /// </summary>
            [ProtoMember(2)] public ChipRewardProto reward { get; set; }
        }

        [ProtoContract]
        public class ChipsPositionsProto : IExtensible
        {
            private IExtension __pbn__extensionData;
            IExtension IExtensible.GetExtensionObject(bool createIfMissing)
                => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

            /// <summary>
            /// ChipProto is also used by FallenChipProto.chip, so changing it changes the encoding
            /// of both lists.
            /// </summary>
            [ProtoMember(1)] public List<ChipProto> chipsOnBoard { get; } = new List<ChipProto>();
            [ProtoMember(2)] public List<FallenChipProto> fallenChips { get; } = new List<FallenChipProto>();

            [ProtoContract]
            public class ChipProto : IExtensible
            {
                private IExtension __pbn__extensionData;
                IExtension IExtensible.GetExtensionObject(bool createIfMissing)
                    => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

                [ProtoContract]
                public class PositionProto : IExtensible
                {
                    private IExtension __pbn__extensionData;
                    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
                        => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

                    /// <summary>
                    /// Both coordinates read as 0.0 when they are not sent.
                    /// </summary>
                    [ProtoMember(1)] public double oxPosition { get; set; }
                    [ProtoMember(2)] public double oyPosition { get; set; }
                }

                [ProtoMember(1)] public int id { get; set; }

                [ProtoMember(2)] public PositionProto position { get; set; }
            }

            [ProtoContract]
            public class FallenChipProto : IExtensible
            {
                private IExtension __pbn__extensionData;
                IExtension IExtensible.GetExtensionObject(bool createIfMissing)
                    => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

                /// <summary>
                /// The members carry the implicit encoded values 0, 1 and 2, so reordering or
                /// inserting members changes how stored values decode. LEFT is what a missing
                /// fallenPosition reads as.
                /// </summary>
                [ProtoContract]
                public enum FallenPositionProto
                {
                    LEFT,
                    RIGHT,
                    BOTTOM
                }

                /// <summary>
                /// chip is null after deserialisation when the field was not sent.
                /// </summary>
                [ProtoMember(1)] public ChipProto chip { get; set; }

                [ProtoMember(2)] public FallenPositionProto fallenPosition { get; set; }
            }
        }
    }
}
