/*
 * Loads an XML document in the constructor and, on Read, walks it into a MiniGameConfiguration.
 * Each Round under Rounds becomes a RoundConfiguration with its raw attribute strings, its Execute
 * and Parameters nodes, and one ComponentConfiguration per Component element. Templates/Execute
 * and Templates/Parameters become the shared TemplateConfiguration. Only jump, count and interval
 * are converted here, to bool and int; everything else is passed on as text. The reader owns the
 * document, so Read must run before Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MinigameEngine.Core.Components;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Enums;
using Evtero.Xml;
using MiniGameConfiguration = MinigameEngine.Infrastructure.Configuration.MiniGameConfiguration;

namespace MinigameEngine.Core.Configuration
{
    /// <summary>
    /// Represents the <see cref="IMiniGameConfigurationReader"/> implementation that can parse XML configuration of round and provides access to configuration values
    /// Example of using this tool:
    /// XmlMiniGameConfigurationReader reader = new XmlMiniGameConfigurationReader(configurationStream);
    /// var miniGameConfiguration = reader.Read();
    /// 
    /// after this operation you can use miniGameConfiguration to get configured rounds
    /// </summary>
    public class XmlMiniGameConfigurationReader : IMiniGameConfigurationReader, IDisposable
    {

        /// <summary>The xml document that contains configuration</summary>
        private readonly Xml xDocument;

        /// <summary>Initializes this instance of <see cref="XmlMiniGameConfigurationReader"/></summary>
        /// <exception cref="System.ArgumentNullException">Thrown when the stream is null</exception>
        public XmlMiniGameConfigurationReader(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The whole document is loaded here, so each later Read works on the same parsed tree.
            xDocument = Xml.Load(stream);
        }

        #region Implementation of IMiniGameConfigurationReader

        /// <summary>
        /// Reads the mini game configuration
        /// </summary>
        /// <returns>The <see cref="MiniGameConfiguration"/> instance</returns>
        public MiniGameConfiguration Read()
        {
            // Only direct Round children of the root's Rounds elements count; Round elements
            // placed elsewhere are ignored.
            XmlNode[] rounds = xDocument.Root.Elements(MiniGameConfigurationConstrants.RoundsNodeName).Elements(MiniGameConfigurationConstrants.RoundNodeName).ToArray();
            // SingleOrDefault yields null when Execute is absent and throws
            // InvalidOperationException when more than one exists.
            XmlNode templatesNode = xDocument.Root.Elements(MiniGameConfigurationConstrants.TemplatesNodeName).Elements(MiniGameConfigurationConstrants.TemplatesExecute).SingleOrDefault();
            XmlNode parametersNode = xDocument.Root.Elements(MiniGameConfigurationConstrants.TemplatesNodeName).Elements(MiniGameConfigurationConstrants.ParametersNodeName).SingleOrDefault();
            TemplateConfiguration templateConfiguration = new TemplateConfiguration(templatesNode, parametersNode);
            // The capacity matches the round count, because exactly one configuration is added per
            // Round.
            List<RoundConfiguration> rconfigurations = new List<RoundConfiguration>(rounds.Count());
            foreach (XmlNode round in rounds)
            {
                string name = GetAttributeValue(round, MiniGameConfigurationConstrants.CommonNameAttributeKey);
                string type = GetAttributeValue(round, MiniGameConfigurationConstrants.RoundType);
                // A missing jump attribute means true. A present value must parse with bool.Parse,
                // otherwise it throws FormatException.
                bool jump = GetBoolAttributeValue(round, MiniGameConfigurationConstrants.Jump, true);
                string scene = GetAttributeValue(round, MiniGameConfigurationConstrants.RoundScene);
                string align = GetAttributeValue(round, MiniGameConfigurationConstrants.RoundSceneAlign);
                string returnv = GetAttributeValue(round, MiniGameConfigurationConstrants.RoundReturns);
                string dimPercent = GetAttributeValue(round, MiniGameConfigurationConstrants.DimPercent);
                string isFinal = GetAttributeValue(round, MiniGameConfigurationConstrants.IsFinalRound);
                List<ComponentConfiguration> components = new List<ComponentConfiguration>();
                // Descendants searches the whole subtree, so a second Components element anywhere
                // under the round makes SingleOrDefault throw.
                XmlNode componentsNode = round.Descendants(MiniGameConfigurationConstrants.RoundComponents).SingleOrDefault();
                if (componentsNode != null)
                {
                    // Every Component at any depth under Components is visited, including ones
                    // nested inside another Component.
                    foreach (XmlNode componentNode in componentsNode.Descendants(MiniGameConfigurationConstrants.RoundComponent))
                    {
                        XmlNode templateNode = componentNode.Descendants(MiniGameConfigurationConstrants.ComponentTemplate).SingleOrDefault();
                        XmlNode placeholderNode = componentNode.Descendants(MiniGameConfigurationConstrants.ComponentPlaceholder).SingleOrDefault();
                        XmlNode creationNode = componentNode.Descendants(MiniGameConfigurationConstrants.ComponentCreate).SingleOrDefault();
                        
                        // Template and PlaceHolder are read with the same three attributes. Either
                        // one is null when its element is missing.
                        ComponentTemplateConfiguration template = templateNode != null 
                            ? new ComponentTemplateConfiguration(GetAttributeValue(templateNode, MiniGameConfigurationConstrants.ComponentTemplateValue), 
                                                            GetIntAttributeValue(templateNode, MiniGameConfigurationConstrants.ComponentTemplateCount), 
                                                            GetAttributeValue(templateNode, MiniGameConfigurationConstrants.ComponentTemplateSourceScene)) 
                            : null;
                        ComponentTemplateConfiguration placeHolder = placeholderNode != null
                            ? new ComponentTemplateConfiguration(GetAttributeValue(placeholderNode,MiniGameConfigurationConstrants.ComponentTemplateValue), 
                                                            GetIntAttributeValue(placeholderNode,MiniGameConfigurationConstrants.ComponentTemplateCount), 
                                                            GetAttributeValue(placeholderNode,MiniGameConfigurationConstrants.ComponentTemplateSourceScene))
                            : null;
                        // Creation supplies the source scene, the source id and a template name,
                        // in that order.
                        ComponentCreateConfiguration sceneCreation = creationNode != null
                            ? new ComponentCreateConfiguration(GetAttributeValue(creationNode, MiniGameConfigurationConstrants.ComponentTemplateSourceScene), 
                                                            GetAttributeValue(creationNode, MiniGameConfigurationConstrants.ComponentSourceId), 
                                                            GetAttributeValue(creationNode, MiniGameConfigurationConstrants.ComponentCreateTemplate)) 
                            : null;
                        // Arguments go in the order type, behaviour, template, sendValue, name,
                        // creation, placeholder, interval. A missing interval becomes 0.
                        components.Add(new ComponentConfiguration(GetAttributeValue(componentNode, MiniGameConfigurationConstrants.ComponentType),
                                                            GetAttributeValue(componentNode, MiniGameConfigurationConstrants.ComoponentBehaviour),
                                                            template,
                                                            GetAttributeValue(componentNode, MiniGameConfigurationConstrants.SendValue),
                                                            GetAttributeValue(componentNode, MiniGameConfigurationConstrants.CommonNameAttributeKey),
                                                            sceneCreation,
                                                            placeHolder,
                                                            GetIntAttributeValue(componentNode, MiniGameConfigurationConstrants.ComponentInterval)));
                    }
                }

                // Execute and Parameters are also searched at any depth, so more than one match
                // anywhere under the round throws.
                var execute = round.Descendants(MiniGameConfigurationConstrants.ComponentExecute).SingleOrDefault();
                var parameters = round.Descendants(MiniGameConfigurationConstrants.ParametersNodeName).SingleOrDefault();
                var roundConfiguration = new RoundConfiguration(name, type, scene, align, jump, execute, parameters, dimPercent, components, returnv, isFinal);
                rconfigurations.Add(roundConfiguration);
            }

            // The root's name attribute names the whole mini game.
            return new MiniGameConfiguration(GetAttributeValue(xDocument.Root, MiniGameConfigurationConstrants.CommonNameAttributeKey), rconfigurations, templateConfiguration);
        }

        private static int GetIntAttributeValue(XmlNode element, string name)
        {
            // Convert.ToInt32 turns a missing (null) attribute into 0 and throws FormatException
            // on non-numeric text. For example, a Template without count gives 0, and the factory
            // then creates no buttons.
            return Convert.ToInt32(GetAttributeValue(element, name));
        }


        private static string GetAttributeValue(XmlNode element, string name)
        {
            return element.Attribute(name);
        }
        
        /// <summary>
        /// Only this helper has a default. The other helpers pass a missing attribute on as null,
        /// or as 0 for ints.
        /// </summary>
        private static bool GetBoolAttributeValue(XmlNode element, string name, bool defaultValue)
        {
            string attributeValue = element.Attribute(name);
            return attributeValue == null ? defaultValue :  bool.Parse(attributeValue);
        }

        #endregion

        /// <summary>
        /// Disposes the loaded xml document
        /// </summary>
        public void Dispose()
        {
            // Releases the loaded document; Read cannot be used after this.
            xDocument.Dispose();
        }
    }
}
