/*
 * Rewrites criteria paths using two dictionaries that a subclass supplies, and wires that mapping
 * into the static events of ConditionTranslator. The constructor loads the collection map first
 * and then the property map. HookTranslator subscribes the handlers, and UnhookTranslator or
 * Dispose removes them. Because the events are static, an instance keeps translating until it is
 * unhooked. Dispose unhooks before it clears the maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;

namespace OblaVo.Filters.Conditions
{
	public abstract class CriteriaPathTranslatorBase : IDisposable
	{
		private IDictionary<string, string> mPropertyPaths;
		private IDictionary<string, string> mCollections;

		protected CriteriaPathTranslatorBase()
		{
			// The abstract getters run from the base constructor, so subclass overrides execute
			// before the subclass constructor body and cannot depend on fields set there.
			Init();
		}

		private void Init()
		{
			this.mCollections = GetCollectionPaths();
			this.mPropertyPaths = GetPropertyPaths();
		}

		public void Dispose()
		{
			UnhookTranslator();
			if (mPropertyPaths != null)
			{
				mPropertyPaths.Clear();
				mPropertyPaths = null;
			}
			if (mCollections != null)
			{
				mCollections.Clear();
				mCollections = null;
			}
		}

		protected abstract IDictionary<string, string> GetCollectionPaths();
		protected abstract IDictionary<string, string> GetPropertyPaths();

		public void HookTranslator()
		{
			ConditionTranslator.TranslatePath += TranslatePath;
			ConditionTranslator.TranslateCollection += TranslateCollection;
			ConditionTranslator.TranslateMetadataFieldPath += TranslateMetadataFieldPath;
			ConditionTranslator.CustomiseCriteria += CustomiseCriteria;
		}

		public void UnhookTranslator()
		{
			ConditionTranslator.TranslateCollection -= TranslateCollection;
			ConditionTranslator.TranslatePath -= TranslatePath;
			ConditionTranslator.TranslateMetadataFieldPath -= TranslateMetadataFieldPath;
			ConditionTranslator.CustomiseCriteria -= CustomiseCriteria;
		}

		protected virtual void TranslateCollection(TranslateTargetPathEventArgs e)
		{
			// Picks the first key in dictionary order that is a prefix of the path and replaces
			// the whole path, not just the prefix. For example, with key "Items", the path
			// "Items.Name" becomes the mapped value, and OriginalPath records "Items".
			var translatedCollectionPath = mCollections.Keys.FirstOrDefault(k => e.TargetPath.StartsWith(k));
			if (String.IsNullOrEmpty(translatedCollectionPath))
			{
				return;
			}

			e.TargetPath = mCollections[translatedCollectionPath];
			e.OriginalPath = translatedCollectionPath;
		}

		protected virtual void TranslatePath(TranslateTargetPathEventArgs e)
		{
			// Matches exact paths only, and paths without an entry pass through unchanged.
			if (!mPropertyPaths.ContainsKey(e.TargetPath)) return;
			e.OriginalPath = e.TargetPath;
			e.TargetPath = mPropertyPaths[e.TargetPath];
		}

		protected virtual void TranslateMetadataFieldPath(TranslateTargetPathEventArgs e)
		{
		}

		protected virtual void CustomiseCriteria(CustomCriteriaEventArgs e)
		{
			// DEV NOTE: This has not been made abstract, as sub-classes may not wish to have 
			// to implement it if there is no logic required.
		}
	}
}
