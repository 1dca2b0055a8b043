/*
 * Maps card layout templates to the page settings that depend on them: where the second page
 * starts, whether a template is legacy, the ace id of modern templates, and the pair of page
 * templates a layout is split into. Every answer comes from fixed lists, a map or a switch set up
 * with the instance and never changed afterwards, so the methods share no mutable state and can be
 * called in any order.
 */
using System;
using System.Collections.Generic;

namespace ZALVETIA.Common.UI.UserInterface.RomanRiddle.GroupPages
{
    public class CardTemplatesHelper
    {
        private const int SingleAceSecondPageStartPosition = 12;
        private const int DoubleAceSecondPageStartPosition = 13;
        private const int DefaultAcePosition = 11;

        /// <summary>
        /// Only templates in the double-ace list get 13; every other value, legacy or unknown ones
        /// included, gets 12, e.g. LayoutType141 gives 12.
        /// </summary>
        public int GetSecondPageStartPosition(CardLayoutTemplate cardLayoutTemplate)
        {
            // default second page start position is 12; double ace templates start at 13.
            // double ace is a layout type 172
            // this exception is needed only for current templates, this shouldn't be used for new templates
            return _doubleAceCardLayoutTemplates.Contains(cardLayoutTemplate)
                ? DoubleAceSecondPageStartPosition
                : SingleAceSecondPageStartPosition;
        }

        public bool IsLegacyTemplate(CardLayoutTemplate template) => _legacyCardLayoutTemplates.Contains(template);

        /// <summary>
        /// Returns false with aceId 0 for any template missing from the modern map, such as legacy
        /// LayoutType111; each mapped template currently yields 11.
        /// </summary>
        public bool TryGetAceIdForModernTemplate(CardLayoutTemplate template, out int aceId)
        {
            return _modernAcePositionTemplates.TryGetValue(template, out aceId);
        }

        /// <summary>
        /// The first item is LayoutType112 only for LayoutType172 and LayoutType111 otherwise; the
        /// second is 30, 40 or 60. Any layout without its own case, legacy ones included, gets the
        /// same 111/30 pair as LayoutType141.
        /// </summary>
        public Tuple<CardLayoutTemplate, CardLayoutTemplate> GetLayoutPageTemplates(CardLayoutTemplate cardLayout)
        {
            switch (cardLayout)
            {
                case CardLayoutTemplate.LayoutType141:
                    return new Tuple<CardLayoutTemplate, CardLayoutTemplate>(CardLayoutTemplate.LayoutType111, CardLayoutTemplate.LayoutType30);
                case CardLayoutTemplate.LayoutType151:
                    return new Tuple<CardLayoutTemplate, CardLayoutTemplate>(CardLayoutTemplate.LayoutType111, CardLayoutTemplate.LayoutType40);
                case CardLayoutTemplate.LayoutType171:
                    return new Tuple<CardLayoutTemplate, CardLayoutTemplate>(CardLayoutTemplate.LayoutType111, CardLayoutTemplate.LayoutType60);
                case CardLayoutTemplate.LayoutType172:
                    return new Tuple<CardLayoutTemplate, CardLayoutTemplate>(CardLayoutTemplate.LayoutType112, CardLayoutTemplate.LayoutType60);
                default:
                    return new Tuple<CardLayoutTemplate, CardLayoutTemplate>(CardLayoutTemplate.LayoutType111, CardLayoutTemplate.LayoutType30);
            }
        }

        private readonly IList<CardLayoutTemplate> _legacyCardLayoutTemplates = new List<CardLayoutTemplate> { CardLayoutTemplate.LayoutType111, CardLayoutTemplate.LayoutType112, CardLayoutTemplate.LayoutType121 };

        /// <summary>
        /// These four templates are exactly the ones with their own case in GetLayoutPageTemplates;
        /// a template added only here still falls to that switch's default split.
        /// </summary>
        private readonly IDictionary<CardLayoutTemplate, int> _modernAcePositionTemplates = new Dictionary<CardLayoutTemplate, int>
        {
            { CardLayoutTemplate.LayoutType141, DefaultAcePosition },
            { CardLayoutTemplate.LayoutType151, DefaultAcePosition },
            { CardLayoutTemplate.LayoutType171, DefaultAcePosition },
            { CardLayoutTemplate.LayoutType172, DefaultAcePosition }
        };

        /// <summary>
        /// Read only by GetSecondPageStartPosition.
        /// </summary>
        private readonly List<CardLayoutTemplate> _doubleAceCardLayoutTemplates = new List<CardLayoutTemplate> { CardLayoutTemplate.LayoutType172 };
    }
}
