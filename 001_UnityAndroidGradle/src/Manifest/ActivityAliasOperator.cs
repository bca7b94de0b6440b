/*
 * Handles the activity-alias manifest element for parsing, serializing and merging. During parsing
 * it creates an empty ActivityAlias, reports intent-filter and meta-data as the accepted child
 * tags, and files each parsed child into the matching list. Serializing writes intent filters
 * before meta-data. Merging replaces the base alias's two lists with the result of merging them
 * against the modified alias.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Unity.Android.Gradle.Manifest
{
    class ActivityAliasOperator : IParseable, IOperator, ISerializable, IMergeable
    {
        BaseElement IParseable.CreateElement()
        {
            return new ActivityAlias();
        }

        string[] IParseable.GetSupportedChildrenNames()
        {
            return m_SupportedChildren;
        }

        /// <summary>
        /// Children of any type other than IntentFilter or MetaData throw ArgumentNullException
        /// with a message naming that type.
        /// </summary>
        void IParseable.SetChild(BaseElement parent, BaseElement child)
        {
            var activityAlias = ManifestUtils.CastElement<ActivityAlias>(parent);

            switch (child)
            {
                case IntentFilter intentFilter:
                    activityAlias.IntentFilterList.AddElement(intentFilter);
                    break;
                case MetaData metaData:
                    activityAlias.MetaDataList.AddElement(metaData);
                    break;

                default:
                    throw new ArgumentNullException($"ActivityAlias can not host child of type {child.GetType()}.");
            }
        }

        void ISerializable.Serialize(XmlNode xmlParent, Dictionary<string, string> xmlnsDefinitions, BaseElement container)
        {
            var activityAlias = ManifestUtils.CastElement<ActivityAlias>(container);

            Serializer.SerializeElement(xmlParent, xmlnsDefinitions, activityAlias.IntentFilterList);
            Serializer.SerializeElement(xmlParent, xmlnsDefinitions, activityAlias.MetaDataList);
        }

        /// <summary>
        /// The merged lists are assigned back onto baseElement, so the base alias is changed in
        /// place; mergeState is passed through to each list merge.
        /// </summary>
        void IMergeable.Merge(BaseElement baseElement, BaseElement mods, MergeState mergeState)
        {
            var originalActivityAlias = ManifestUtils.CastElement<ActivityAlias>(baseElement);
            var modActivityAlias = ManifestUtils.CastElement<ActivityAlias>(mods);

            originalActivityAlias.IntentFilterList = Merger.MergeElements(originalActivityAlias.IntentFilterList, modActivityAlias.IntentFilterList, mergeState);
            originalActivityAlias.MetaDataList = Merger.MergeElements(originalActivityAlias.MetaDataList, modActivityAlias.MetaDataList, mergeState);
        }

        /// <summary>
        /// Tag names returned as the accepted children; they correspond to the IntentFilter and
        /// MetaData cases in SetChild and the two lists written by Serialize.
        /// </summary>
        static readonly string[] m_SupportedChildren =
        {
            "intent-filter",
            "meta-data",
        };
    }
}
