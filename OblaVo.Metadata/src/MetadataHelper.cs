using System;
using System.Collections;
using System.Text;

namespace OblaVo.Metadata
{
/// <summary>
/// Static path helpers over a loaded store; every public entry throws InvalidOperationException
/// while the store has no data.
/// </summary>
public class MetadataHelper
{
    /// <summary>
    /// In order to work out a base object (i.e. a root object for this context) we need to to work out when when a
    /// property descends to a subobject (e.g. Risk or Hazard).
    /// Example
    /// ** Assessment Process
    ///    - Hazard Review Team
    ///    + Stakeholders
    ///
    /// The customisation for Assessment to Hazard would be "Assessment.HazardReviewTeam" but the customisation
    /// for the full property path of "Assessment.HazardReviewTeam.Stakeholders" is "Assessment.Stakeholders"
    /// since the "Assessment.HazardReviewTeam" does not have any customisation.
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    public static string GetBaseObjectCustomisationPath(MetadataStore store, string context, string propertyPath)
    {
        if (!store.HasData)
        {
            throw new System.InvalidOperationException("Metadata has not been initialised");
        }

        StringBuilder customisationKey = new StringBuilder();

        // A single segment has no type to resolve and is returned as it stands.
        string[] nodes = propertyPath.Split('.');
        if (nodes.GetUpperBound(0) > 0)
        {
            ClassInfo currentInfo = store.GetClassInfo(nodes[0]);
            if (currentInfo == null)
            {
                // there was no node, so we've got Column Name or something else like Groups, so just return the property path
                return propertyPath;
            }

            customisationKey.Append(currentInfo.TypeName);

            // The loop always breaks on the last segment, so the final node is appended once to
            // whatever key is current at that point.
            for (int count = 1; count < nodes.Length; count ++)
            {
                string key = nodes[count];
                if (count == nodes.GetUpperBound(0))
                {
                    if (count != 0) customisationKey.Append("." + key);    // first level doesn't have a somple, so it is just the node
                    else customisationKey.Append(key);
                    break;
                }

                if (currentInfo == null)
                {
                    if (count != 0) customisationKey.Append("." + key);    // first level doesn't have a somple, so it is just the node
                    else customisationKey.Append(key);
                    break;
                }

                // Each step that moves into a nested or referenced type clears the key, so it
                // restarts from that type's name; e.g. "Assessment.HazardReviewTeam.Stakeholders"
                // becomes "Assessment.Stakeholders".
                ClassInfo classInfo = currentInfo.GetClassInfo(nodes[count]);
                if (classInfo == null)
                {
                    string referenceType = string.Empty;
                    try
                    {
                        // The catch turns an unknown member (null) into an empty reference type,
                        // so the segment is simply appended.
                        MemberInfo memberInfo = currentInfo.GetMember(nodes[count]);
                        referenceType = memberInfo.ReferenceType;
                    }
                    catch {}
                    
                    if (referenceType == string.Empty)
                    {
                        if (count != 0) customisationKey.Append("." + key);    // first level doesn't have a somple, so it is just the node
                        else customisationKey.Append(key);
                    }
                    else
                    {
                        // this would be a type like Hazard or Location
                        ClassInfo subType = store.GetClassInfo(referenceType);

                        if (subType == null)
                        {
                            subType = CheckFirstLevelClassInfos(store, referenceType);
                        }
                        currentInfo = subType;
                        // If neither lookup finds the referenced type, the key restarts from its
                        // name and the next segment ends it.
                        customisationKey.Length = 0;
                        customisationKey.Append(referenceType);  // we need to reset the customisation key, since we are now one level deeper
                    }
                }
                else
                {
                    currentInfo = classInfo;
                    customisationKey.Length = 0;
                    customisationKey.Append(currentInfo.TypeName);
                }
            }
        }
        else
        {
            customisationKey.Append(nodes[0]);
        }

        string result = customisationKey.ToString();

        /* the property path may be "++Hazard++001.Details.Attachments .Content", but that customisation key will be
         * "Hazard.Details.Content", but we just need the last 2 parts which is
         * "Details.Content". METHOD: Split the customisation key, and then work out how many 
         * segments. Then if more than 2 segments only use the last 2 */
        string[] resultNodes = result.Split('.');
        int upperbound = resultNodes.GetUpperBound(0);

        // Only the last two segments are kept, e.g. "Hazard.Details.Content" gives
        // "Details.Content"; a single segment passes through.
        if (upperbound >= 1)
        {
            result = resultNodes[upperbound - 1] + '.' + resultNodes[upperbound];
        }
        else if (upperbound == 0)
        {
            result = resultNodes[0];
        }

        return result;
    }
    
    #region GetMemberForProperty methods

    public static MemberInfo GetMemberForProperty(MetadataStore store, string context, string propertyPath)
    {
        if (!store.HasData)
        {
            throw new System.InvalidOperationException("Metadata has not been initialised");
        }

        string[] nodes = propertyPath.Split('.');

        ClassInfo classInfo;

        // When the context differs from the first node, that node is searched for at any depth
        // below the context type rather than at top level.
        if (context != null
            && context.Trim().Length > 0
            && context != nodes[0])
        {
            classInfo = store.GetClassInfo(context);
            classInfo = classInfo == null ? null : FindClassInfo(classInfo, nodes[0]);
        }
        else
        {
            classInfo = store.GetClassInfo(nodes[0]);
            if (classInfo == null)
            {
                classInfo = CheckFirstLevelClassInfos(store, nodes[0]);
            }
        }

        return GetMemberForProperty(store, classInfo, nodes);
    }

    public static MemberInfo GetMemberForProperty(MetadataStore store, string propertyPath)
    {
        if (!store.HasData)
        {
            throw new System.InvalidOperationException("Metadata has not been initialised");
        }

        string[] nodes = propertyPath.Split('.');

        ClassInfo classInfo;

        classInfo = store.GetClassInfo(nodes[0]);

        if (classInfo == null)
        {
            classInfo = CheckFirstLevelClassInfos(store, nodes[0]);
        }

        return GetMemberForProperty(store, classInfo, nodes);
    }

    public static MemberInfo GetMemberForProperty(MetadataStore store, string context, string objectType, string propertyName)
    {
        if (!store.HasData)
        {
            throw new System.InvalidOperationException("Metadata has not been initialised");
        }

        // Same context and type uses the top-level lookup; a different context searches below it.
        if (context != objectType)
        {
            return GetMemberForProperty(store, context, string.Format("{0}.{1}", objectType, propertyName));	
        }
        else
        {
            return GetMemberForProperty(store, string.Format("{0}.{1}", objectType, propertyName));
        }
    }
    #endregion

    public static ArrayList GetColumnsReferencingObject(MetadataStore store, string objectName)
    {
        if (!store.HasData)
        {
            throw new System.InvalidOperationException("Metadata has not been initialised");
        }

        ArrayList columns = new ArrayList();

        Hashtable currentClassInfos = store.ClassInfos;

        foreach (object obj in currentClassInfos.Values)
        {
            ClassInfo info = obj as ClassInfo;
            // Members of the named type itself are skipped, though its nested children are not
            // visited either.
            if (info != null && info.TypeName != objectName)
            {
                GetColumnsReferencingObject(info, ref columns, objectName);
            }
        }

        return columns;
    }
    
    #region private methods

    /// <summary>
    /// Depth-first; returns the first match found in the list order of the children.
    /// </summary>
    private static ClassInfo FindClassInfo(ClassInfo current, string classToFind)
    {
        ClassInfo info = current.GetClassInfo(classToFind);
        if (info == null)
        {
            foreach (ClassInfo subInfo in current.ClassInfosList)
            {
                info = FindClassInfo(subInfo, classToFind);
                if (info != null) break;
            }
        }

        return info;
    }

    /// <summary>
    /// This is a fairly nasty way of getting around the fact that Assessment has been designed with subobjects
    /// attached to the Assessment object. Even Risk which is buried seven levels below Assessment has to be linked
    /// back upto Assessment to get user profiles and site. THIS IS NOT THE CASE FOR OTHER MODULES WHERE RISK IS BURIED
    /// IN HAZARD.
    /// </summary>
    /// <param name="store">Metadata Store</param>
    /// <param name="typeName">The type we are looking for such as "Hazard".</param>
    /// <returns></returns>
    private static ClassInfo CheckFirstLevelClassInfos(MetadataStore store, string typeName)
    {
        // Searches only one level of children under each top-level type, in Hashtable order.
        foreach (object obj in store.ClassInfos.Values)
        {
            ClassInfo info = obj as ClassInfo;
            if (info != null)
            {
                ClassInfo child = info.GetClassInfo(typeName);
                if (child != null)
                {
                    return child;
                }
            }
        }
        return null;
    }

    private static void GetColumnsReferencingObject(ClassInfo info, ref ArrayList columns, string objectName)
    {
        foreach (object obj in info.Members.Values)
        {
            MemberInfo member = obj as MemberInfo;
            if (member != null)
            {
                if (member.ReferenceType == objectName)
                {
                    // Each entry is "table:column:key" using the owning type's primary key, e.g.
                    // "Risk:HazardId:RiskId".
                    columns.Add(string.Format("{0}:{1}:{2}", member.DbTable, member.DbColumn, info.PrimaryKey));
                }
            }
        }

        foreach (object obj in info.ClassInfos.Values)
        {
            ClassInfo subInfo = obj as ClassInfo;
            if (subInfo != null)
            {
                GetColumnsReferencingObject(subInfo, ref columns, objectName);
            }
        }
    }

    /// <summary>
    /// Segment 0 is already resolved as current; the middle segments are walked, and the last one
    /// is looked up as a member.
    /// </summary>
    private static MemberInfo GetMemberForProperty(MetadataStore store, ClassInfo current, string[] nodes)
    {
        for (int count = 1; current != null && count < nodes.Length - 1; count++)
        {
			string typeKey = nodes[count];

			if (typeKey.IndexOf(':') > -1)
			{
				// A segment like "Name:suffix" is looked up by the part before the colon only.
				typeKey = typeKey.Split(':')[0];
			}

			ClassInfo info = current.GetClassInfo(typeKey);
            if (info == null)
            {
                MemberInfo member = current.GetMember(typeKey);
                // A middle segment that is not a reference ends the walk: an Xml member is
                // returned in place of the final member, anything else gives null, as does an
                // unknown member name.
                if (member == null) return null;
                if (member.ReferenceType.Trim().Length == 0)
                {
                    if (member.DataType == DataType.Xml)
                    {
                        return member;
                    }
                    else return null;
                }
				else
				{
					info = store.GetClassInfo(member.ReferenceType);
					if (info == null)
					{
                        info = CheckFirstLevelClassInfos(store, member.ReferenceType);
					}
				}
            }
            current = info;
        }
        return current == null ? null : current.GetMember(nodes[nodes.Length - 1]);
    }

    #endregion

}
}
