/*
 * Security graph node for person-related-person objects; resolving properties marks it as relating
 * and copies its existing PersonID value under the ID key.
 */
using OblaVo.Bacchus.Security.Common;

namespace BacchusServiceClient
{
    class PersonRelatedPersonSecurityGraphNode: SecurityGraphNode
    {
        public PersonRelatedPersonSecurityGraphNode() : base(SecurableObjectType.PersonRelatedPerson) { }

        public override void ResolveProperties(int objectID)
        {
            object personId = this.Properties["PersonID"];
            Properties.Add("Relating", true);
            Properties.Add("ID", personId);
        }
    }
}
