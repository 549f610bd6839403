/*
 * Narrows a user's already granted command permissions to what their licence type allows, then
 * removes incident-occurrence commands when the application server reports that feature disabled.
 * FilterSecurableCommands is the only method. It picks a starting set by licence key type, either
 * from the caller's array or from the fixed permission tables in the public static arrays below,
 * and collects it in an ArrayList that it converts back to a typed array at the end. The feature
 * check asks the default ApplicationServerClientProxy instance on every call, after the licence
 * step, so it applies to every licence type. The class holds no instance state.
 */
using System;
using System.Collections;
using OblaVo.Bacchus.Security.Common;
using OblaVo.Bacchus.BusinessObjects.Security;

namespace OblaVo.Bacchus.ServiceClient
{
	/// <summary>
	/// Summary description for LicenceRestrictions.
	/// </summary>
	public class LicenceRestrictions
	{
		/// <summary>
		/// Private so the class cannot be instantiated; every member is static and used through the
		/// type name.
		/// </summary>
		private LicenceRestrictions()
		{
		}

		/// <summary>
		/// Here we implement Licence Restriction
		/// </summary>
		public static SecurableCommandID[] FilterSecurableCommands(SecurableCommandID[] preGrantedPermissions, CountableKeyType type)
		{
			// Working list filled by the switch and then pruned by value, which is why an
			// ArrayList is used before copying into a SecurableCommandID array.
			ArrayList al = new ArrayList();
			// There is no default branch, so a key type not named in these cases adds nothing and
			// the result is an empty array. A null preGrantedPermissions throws in the two
			// filtering cases (on .Length) and in NONE (AddRange rejects null). MAX_ADMIN_USER
			// never reads it.
			switch (type)
			{
				// Secondary-user licence: keep only granted commands that also appear in
				// SecondaryLicencePermissions. The caller's order is kept, and so is any command
				// passed in more than once.
				case CountableKeyType.MAX_SECONDARY_USERS : 
					//Filter out commands that only secondary users can execute.
					for(int i=0;i<preGrantedPermissions.Length;++i)
					{
						// Linear search of the table for each granted command. For example,
						// COMMAND_136 is in the secondary table and survives, while
						// SEC_ADD_ADMIN_USER is not and is dropped.
						if(Array.IndexOf(SecondaryLicencePermissions, preGrantedPermissions[i])>-1)
						{
							al.Add(preGrantedPermissions[i]);
						}
					}

					break;
				// Business-user licence: the same intersection, this time against
				// BusinessLicencePermissions. Example: granted [COMMAND_121, COMMAND_136,
				// INC_COMMAND_ID_09001] gives [COMMAND_121, INC_COMMAND_ID_09001], because
				// COMMAND_136 appears only in the secondary table.
				case CountableKeyType.MAX_USERS : 
					//Filter out commands that only Business users can execute.
					for(int i=0;i<preGrantedPermissions.Length;++i)
					{
						// The business table is not a subset of the secondary one.
						// INC_COMMAND_ID_09013 passes here but is filtered out in the secondary
						// case.
						if(Array.IndexOf(BusinessLicencePermissions, preGrantedPermissions[i])>-1)
						{
							al.Add(preGrantedPermissions[i]);
						}
					}
					break;
				// Admin licence: the caller's grants are ignored and replaced by the administrator
				// table, so the outcome does not depend on preGrantedPermissions. None of its
				// entries is in IncidentOccurrencePermissions, so with the tables as initialised
				// the result is just SEC_ADD_ADMIN_USER.
				case CountableKeyType.MAX_ADMIN_USER : 
					//This is an admin user so add the admin permissions
					al.AddRange(AdministratorLicencePermissions);

					break;
				// No licence limit: every granted command is copied unfiltered, duplicates
				// included, and only the incident check below can take any out.
				case CountableKeyType.NONE :
					//No user limit applies, so give them all the permissions they need and then check for other stuff.
					al.AddRange(preGrantedPermissions);
					break;
			}

			//Now let's check if they have access to the Incident Occurrence Rights
			if(!ApplicationServerClientProxy.DefaultInstance().IsFeatureEnabled(BooleanKeyType.ENABLE_INCIDENT_OCCURRENCES))
			{
				//Take out all the Incident Occurrences Permissions
				SecurableCommandID[] existingPermissions = (SecurableCommandID[])al.ToArray(typeof(SecurableCommandID));
				// Walks the incident table rather than the working list, so each incident command
				// is looked up once however long the list is. Continuing the business example with
				// the feature off, INC_COMMAND_ID_09001 is found, and [COMMAND_121,
				// INC_COMMAND_ID_09001] becomes [COMMAND_121].
				for(int i=0;i<IncidentOccurrencePermissions.Length;++i)
				{
					// Presence is tested against the snapshot taken before any removal. Each pass
					// removes only copies of the value being tested, so the snapshot and the live
					// list still agree on every value not yet visited.
					if(Array.IndexOf(existingPermissions, IncidentOccurrencePermissions[i])>-1)
					{
						// ArrayList.Remove drops only the first matching entry, so it is repeated
						// until a command passed in twice has no copy left.
						while(al.Contains(IncidentOccurrencePermissions[i]))
							al.Remove(IncidentOccurrencePermissions[i]);
					}
				}
			}

			// Copies the surviving entries into a new typed array in their starting order. An
			// empty list gives a zero-length array, not null.
			return (SecurableCommandID[])al.ToArray(typeof(SecurableCommandID));
		}

		/// <summary>
		/// Allow list for MAX_SECONDARY_USERS, the largest of the tables. It overlaps
		/// IncidentOccurrencePermissions, for example at INC_COMMAND_ID_09001 and COMMAND_5001, so
		/// those commands pass the licence filter but are still removed when the incident feature
		/// is off. The field is public, static and not readonly, and it is read at call time, so
		/// any change made to the array changes the filter.
		/// </summary>
		public static SecurableCommandID[] SecondaryLicencePermissions = 
			new SecurableCommandID[]
			{
				SecurableCommandID.SEC_COMMAND_ID_35008 , 
				SecurableCommandID.SEC_COMMAND_ID_35009 , 
				SecurableCommandID.SEC_COMMAND_ID_35010 , 
				SecurableCommandID.SEC_COMMAND_ID_35012 , 
				SecurableCommandID.SEC_COMMAND_ID_35011 , 
				SecurableCommandID.SEC_COMMAND_ID_35013 , 
				SecurableCommandID.COMMAND_136 , 
				SecurableCommandID.COMMAND_132 , 
				SecurableCommandID.COMMAND_134 , 
				SecurableCommandID.COMMAND_133 , 
				SecurableCommandID.COMMAND_127 , 
				SecurableCommandID.COMMAND_151 , 
				SecurableCommandID.COMMAND_156 , 
				SecurableCommandID.COMMAND_152 , 
				SecurableCommandID.COMMAND_153 , 
				SecurableCommandID.COMMAND_154 , 
				SecurableCommandID.COMMAND_155 , 
				SecurableCommandID.COMMAND_173 , 
				SecurableCommandID.COMMAND_172 , 
				SecurableCommandID.COMMAND_171 , 
				SecurableCommandID.COMMAND_174 , 
				SecurableCommandID.COMMAND_175 , 
				SecurableCommandID.COMMAND_123 , 
				SecurableCommandID.COMMAND_122 , 
				SecurableCommandID.COMMAND_135 , 
				SecurableCommandID.COMMAND_108 , 
				SecurableCommandID.COMMAND_121 , 
				SecurableCommandID.COMMAND_139 , 
				SecurableCommandID.COMMAND_103 , 
				SecurableCommandID.COMMAND_1033 , 
				SecurableCommandID.COMMAND_1034 , 
				SecurableCommandID.COMMAND_1031 , 
				SecurableCommandID.COMMAND_1032 , 
				SecurableCommandID.COMMAND_1030 , 
				SecurableCommandID.COMMAND_1035 , 
				SecurableCommandID.COMMAND_1029 , 
				SecurableCommandID.COMMAND_1028 , 
				SecurableCommandID.COMMAND_140 , 
				SecurableCommandID.COMMAND_1027 , 
				SecurableCommandID.COMMAND_1026 , 
				SecurableCommandID.COMMAND_1025 , 
				SecurableCommandID.COMMAND_1024 , 
				SecurableCommandID.COMMAND_100 , 
				SecurableCommandID.COMMAND_303 , 
				SecurableCommandID.COMMAND_322 , 
				SecurableCommandID.COMMAND_321 , 
				SecurableCommandID.COMMAND_323 , 
				SecurableCommandID.COMMAND_339 , 
				SecurableCommandID.COMMAND_328 , 
				SecurableCommandID.COMMAND_335 , 
				SecurableCommandID.COMMAND_332 , 
				SecurableCommandID.COMMAND_333 , 
				SecurableCommandID.COMMAND_334 , 
				SecurableCommandID.COMMAND_356 , 
				SecurableCommandID.COMMAND_357 , 
				SecurableCommandID.COMMAND_358 , 
				SecurableCommandID.COMMAND_359 , 
				SecurableCommandID.COMMAND_360 , 
				SecurableCommandID.COMMAND_361 , 
				SecurableCommandID.COMMAND_362 , 
				SecurableCommandID.COMMAND_367 , 
				SecurableCommandID.COMMAND_368 , 
				SecurableCommandID.COMMAND_369 , 
				SecurableCommandID.COMMAND_364 , 
				SecurableCommandID.COMMAND_366 , 
				SecurableCommandID.COMMAND_365 , 
				SecurableCommandID.COMMAND_503 , 
				SecurableCommandID.COMMAND_520 , 
				SecurableCommandID.COMMAND_524 , 
				SecurableCommandID.COMMAND_521 , 
				SecurableCommandID.COMMAND_523 , 
				SecurableCommandID.COMMAND_522 , 
				SecurableCommandID.COMMAND_401 , 
				SecurableCommandID.COMMAND_420 , 
				SecurableCommandID.COMMAND_424 , 
				SecurableCommandID.COMMAND_421 , 
				SecurableCommandID.COMMAND_423 , 
				SecurableCommandID.COMMAND_422 , 
				SecurableCommandID.COMMAND_1009 , 
				SecurableCommandID.COMMAND_1008 , 
				SecurableCommandID.COMMAND_1007 , 
				SecurableCommandID.COMMAND_1006 , 
				SecurableCommandID.COMMAND_1005 , 
				SecurableCommandID.COMMAND_1004 , 
				SecurableCommandID.COMMAND_1001 , 
				SecurableCommandID.COMMAND_1050 , 
				SecurableCommandID.COMMAND_1002 , 
				SecurableCommandID.COMMAND_1003 , 
				SecurableCommandID.COMMAND_2001 , 
				SecurableCommandID.COMMAND_2020 , 
				SecurableCommandID.COMMAND_2019 , 
				SecurableCommandID.COMMAND_2028 , 
				SecurableCommandID.COMMAND_2013 , 
				SecurableCommandID.COMMAND_2009 , 
				SecurableCommandID.COMMAND_2017 , 
				SecurableCommandID.COMMAND_2016 , 
				SecurableCommandID.COMMAND_2030 , 
				SecurableCommandID.COMMAND_2032 , 
				SecurableCommandID.COMMAND_2031 , 
				SecurableCommandID.COMMAND_252 , 
				SecurableCommandID.COMMAND_201 , 
				SecurableCommandID.COMMAND_205 , 
				SecurableCommandID.COMMAND_206 , 
				SecurableCommandID.COMMAND_212 , 
				SecurableCommandID.COMMAND_217 , 
				SecurableCommandID.COMMAND_207 , 
				SecurableCommandID.COMMAND_242 , 
				SecurableCommandID.COMMAND_204 , 
				SecurableCommandID.COMMAND_241 , 
				SecurableCommandID.COMMAND_211 , 
				SecurableCommandID.COMMAND_210 , 
				SecurableCommandID.COMMAND_243 , 
				SecurableCommandID.COMMAND_208 , 
				SecurableCommandID.COMMAND_218 , 
				SecurableCommandID.COMMAND_246 , 
				SecurableCommandID.COMMAND_244 , 
				SecurableCommandID.COMMAND_245 , 
				SecurableCommandID.COMMAND_247 , 
				SecurableCommandID.COMMAND_251 , 
				SecurableCommandID.COMMAND_250 , 
				SecurableCommandID.COMMAND_249 , 
				SecurableCommandID.COMMAND_248 , 
				SecurableCommandID.COMMAND_1018 , 
				SecurableCommandID.COMMAND_1019 , 
				SecurableCommandID.COMMAND_1020 , 
				SecurableCommandID.COMMAND_253 , 
				SecurableCommandID.COMMAND_254 , 
				SecurableCommandID.COMMAND_255 , 
				SecurableCommandID.COMMAND_256 , 
				SecurableCommandID.COMMAND_257 , 
				SecurableCommandID.COMMAND_221 , 
				SecurableCommandID.COMMAND_258 , 
				SecurableCommandID.COMMAND_259 , 
				SecurableCommandID.COMMAND_260 , 
				SecurableCommandID.COMMAND_456 , 
				SecurableCommandID.COMMAND_478 , 
				SecurableCommandID.COMMAND_479 , 
				SecurableCommandID.COMMAND_471 , 
				SecurableCommandID.COMMAND_485 , 
				SecurableCommandID.COMMAND_486 , 
				SecurableCommandID.COMMAND_493 , 
				SecurableCommandID.COMMAND_476 , 
				SecurableCommandID.COMMAND_473 , 
				SecurableCommandID.COMMAND_475 , 
				SecurableCommandID.COMMAND_474 , 
				SecurableCommandID.COMMAND_2101 , 
				SecurableCommandID.COMMAND_2117 , 
				SecurableCommandID.COMMAND_2102 , 
				SecurableCommandID.COMMAND_482 , 
				SecurableCommandID.COMMAND_483 , 
				SecurableCommandID.COMMAND_481 , 
				SecurableCommandID.COMMAND_487 , 
				SecurableCommandID.COMMAND_2110 , 
				SecurableCommandID.COMMAND_2111 , 
				SecurableCommandID.COMMAND_2112 , 
				SecurableCommandID.COMMAND_2113 , 
				SecurableCommandID.COMMAND_2128 , 
				SecurableCommandID.INC_COMMAND_ID_09001 , 
				SecurableCommandID.INC_COMMAND_ID_09002 , 
				SecurableCommandID.INC_COMMAND_ID_09003 , 
				SecurableCommandID.INC_COMMAND_ID_09004 , 
				SecurableCommandID.INC_COMMAND_ID_09018 , 
				SecurableCommandID.INC_COMMAND_ID_09005 , 
				SecurableCommandID.INC_COMMAND_ID_09017 , 
				SecurableCommandID.INC_COMMAND_ID_09016 , 
				SecurableCommandID.INC_COMMAND_ID_09015 , 
				SecurableCommandID.INC_COMMAND_ID_09014 , 
				SecurableCommandID.INC_COMMAND_ID_09010 , 
				SecurableCommandID.INC_COMMAND_ID_09007 , 
				SecurableCommandID.COMMAND_5050 , 
				SecurableCommandID.COMMAND_5001 , 
				SecurableCommandID.COMMAND_5039 , 
				SecurableCommandID.COMMAND_5041 , 
				SecurableCommandID.COMMAND_5031 , 
				SecurableCommandID.COMMAND_5040 , 
				SecurableCommandID.COMMAND_5011 , 
				SecurableCommandID.COMMAND_5034 , 
				SecurableCommandID.COMMAND_5049 , 
				SecurableCommandID.COMMAND_5009 , 
				SecurableCommandID.COMMAND_5008 , 
				SecurableCommandID.COMMAND_5037 , 
				SecurableCommandID.COMMAND_5017 , 
				SecurableCommandID.COMMAND_5051 , 
				SecurableCommandID.COMMAND_5018 , 
				SecurableCommandID.COMMAND_5030 , 
				SecurableCommandID.COMMAND_5033 , 
				SecurableCommandID.COMMAND_5002 , 
				SecurableCommandID.COMMAND_5006 , 
				SecurableCommandID.COMMAND_5043 , 
				SecurableCommandID.COMMAND_5042 , 
				SecurableCommandID.COMMAND_5013 , 
				SecurableCommandID.COMMAND_5012 , 
				SecurableCommandID.COMMAND_5015 , 
				SecurableCommandID.COMMAND_5014 , 
				SecurableCommandID.COMMAND_5016 , 
				SecurableCommandID.COMMAND_5052 , 
				SecurableCommandID.COMMAND_5027 , 
				SecurableCommandID.COMMAND_5022 , 
				SecurableCommandID.COMMAND_5020 , 
				SecurableCommandID.COMMAND_5045 , 
				SecurableCommandID.COMMAND_5019 , 
				SecurableCommandID.COMMAND_5023 , 
				SecurableCommandID.COMMAND_5028 , 
				SecurableCommandID.COMMAND_5029 , 
				SecurableCommandID.COMMAND_5025 , 
				SecurableCommandID.COMMAND_5026 , 
				SecurableCommandID.COMMAND_5036 , 
				SecurableCommandID.COMMAND_5035 , 
				SecurableCommandID.COMMAND_5053 , 
				SecurableCommandID.INC_COMMAND_ID_09012 , 
				SecurableCommandID.COMMAND_307 , 
				SecurableCommandID.COMMAND_404 , 
				SecurableCommandID.COMMAND_505 , 
				SecurableCommandID.COMMAND_2018 , 
				SecurableCommandID.COMMAND_106 , 
				SecurableCommandID.COMMAND_454 , 
				SecurableCommandID.COMMAND_215 , 
				SecurableCommandID.COMMAND_2114 , 
				SecurableCommandID.COMMAND_5005 , 
				SecurableCommandID.COMMAND_801 , 
				SecurableCommandID.COMMAND_803
			};


		/// <summary>
		/// Allow list for MAX_USERS. Its last entry, COMMAND_5050, is not in
		/// IncidentOccurrencePermissions (that table stops at COMMAND_5049), so it stays in the
		/// result even with the incident feature off.
		/// </summary>
		public static SecurableCommandID[] BusinessLicencePermissions = 
			new SecurableCommandID[]
		{
			SecurableCommandID.SEC_COMMAND_ID_35008 , 
			SecurableCommandID.SEC_COMMAND_ID_35009 , 
			SecurableCommandID.SEC_COMMAND_ID_35010 , 
			SecurableCommandID.SEC_COMMAND_ID_35012 , 
			SecurableCommandID.SEC_COMMAND_ID_35011 , 
			SecurableCommandID.SEC_COMMAND_ID_35013 , 
			SecurableCommandID.COMMAND_121 , 
			SecurableCommandID.COMMAND_140 , 
			SecurableCommandID.COMMAND_1024 , 
			SecurableCommandID.COMMAND_1025 , 
			SecurableCommandID.COMMAND_1026 , 
			SecurableCommandID.COMMAND_1027 , 
			SecurableCommandID.COMMAND_100 , 
			SecurableCommandID.COMMAND_1028 , 
			SecurableCommandID.COMMAND_1029 , 
			SecurableCommandID.COMMAND_103 , 
			SecurableCommandID.COMMAND_1030 , 
			SecurableCommandID.COMMAND_1031 , 
			SecurableCommandID.COMMAND_1032 , 
			SecurableCommandID.COMMAND_1033 , 
			SecurableCommandID.COMMAND_1034 , 
			SecurableCommandID.COMMAND_303 , 
			SecurableCommandID.COMMAND_322 , 
			SecurableCommandID.COMMAND_321 , 
			SecurableCommandID.COMMAND_323 , 
			SecurableCommandID.COMMAND_339 , 
			SecurableCommandID.COMMAND_328 , 
			SecurableCommandID.COMMAND_503 , 
			SecurableCommandID.COMMAND_401 , 
			SecurableCommandID.COMMAND_1035 , 
			SecurableCommandID.COMMAND_1009 , 
			SecurableCommandID.COMMAND_1008 , 
			SecurableCommandID.COMMAND_1007 , 
			SecurableCommandID.COMMAND_1006 , 
			SecurableCommandID.COMMAND_1005 , 
			SecurableCommandID.COMMAND_1004 , 
			SecurableCommandID.COMMAND_1001 , 
			SecurableCommandID.COMMAND_1050 , 
			SecurableCommandID.COMMAND_1002 , 
			SecurableCommandID.COMMAND_1003 , 
			SecurableCommandID.INC_COMMAND_ID_09001 , 
			SecurableCommandID.INC_COMMAND_ID_09002 , 
			SecurableCommandID.INC_COMMAND_ID_09003 , 
			SecurableCommandID.INC_COMMAND_ID_09004 , 
			SecurableCommandID.INC_COMMAND_ID_09018 , 
			SecurableCommandID.INC_COMMAND_ID_09005 , 
			SecurableCommandID.INC_COMMAND_ID_09017 , 
			SecurableCommandID.INC_COMMAND_ID_09016 , 
			SecurableCommandID.INC_COMMAND_ID_09015 , 
			SecurableCommandID.INC_COMMAND_ID_09014 , 
			SecurableCommandID.INC_COMMAND_ID_09013 , 
			SecurableCommandID.INC_COMMAND_ID_09012 , 
			SecurableCommandID.INC_COMMAND_ID_09010 , 
			SecurableCommandID.INC_COMMAND_ID_09007 , 
			SecurableCommandID.COMMAND_5050
		};

		/// <summary>
		/// Commands taken out of every result when ENABLE_INCIDENT_OCCURRENCES is reported
		/// disabled, whatever the licence type; entries not in the working list are skipped. Some
		/// of these, such as COMMAND_3001 and INC_COMMAND_ID_09006, appear in neither allow table.
		/// The two filtered licence types have already dropped them, so they only come into play
		/// when type is NONE and the caller's grants pass through unfiltered.
		/// </summary>
		public static SecurableCommandID[] IncidentOccurrencePermissions = 
			new SecurableCommandID[]
			{
				SecurableCommandID.COMMAND_3001 , 
				SecurableCommandID.INC_COMMAND_ID_09001 , 
				SecurableCommandID.INC_COMMAND_ID_09002 , 
				SecurableCommandID.INC_COMMAND_ID_09003 , 
				SecurableCommandID.INC_COMMAND_ID_09004 , 
				SecurableCommandID.INC_COMMAND_ID_09018 , 
				SecurableCommandID.INC_COMMAND_ID_09005 , 
				SecurableCommandID.INC_COMMAND_ID_09006 , 
				SecurableCommandID.INC_COMMAND_ID_09019 , 
				SecurableCommandID.INC_COMMAND_ID_09020 , 
				SecurableCommandID.INC_COMMAND_ID_09007 , 
				SecurableCommandID.INC_COMMAND_ID_09008 , 
				SecurableCommandID.INC_COMMAND_ID_09009 , 
				SecurableCommandID.INC_COMMAND_ID_09010 , 
				SecurableCommandID.INC_COMMAND_ID_09011 , 
				SecurableCommandID.INC_COMMAND_ID_09012 , 
				SecurableCommandID.INC_COMMAND_ID_09013 , 
				SecurableCommandID.COMMAND_5001 , 
				SecurableCommandID.COMMAND_5002 , 
				SecurableCommandID.COMMAND_5003 , 
				SecurableCommandID.COMMAND_5004 , 
				SecurableCommandID.COMMAND_5005 , 
				SecurableCommandID.COMMAND_5006 , 
				SecurableCommandID.COMMAND_5007 , 
				SecurableCommandID.COMMAND_5008 , 
				SecurableCommandID.COMMAND_5009 , 
				SecurableCommandID.COMMAND_5010 , 
				SecurableCommandID.COMMAND_5011 , 
				SecurableCommandID.COMMAND_5012 , 
				SecurableCommandID.COMMAND_5013 , 
				SecurableCommandID.COMMAND_5014 , 
				SecurableCommandID.COMMAND_5015 , 
				SecurableCommandID.COMMAND_5016 , 
				SecurableCommandID.COMMAND_5017 , 
				SecurableCommandID.COMMAND_5018 , 
				SecurableCommandID.COMMAND_5019 , 
				SecurableCommandID.COMMAND_5020 , 
				SecurableCommandID.COMMAND_5021 , 
				SecurableCommandID.COMMAND_5022 , 
				SecurableCommandID.COMMAND_5023 , 
				SecurableCommandID.COMMAND_5024 , 
				SecurableCommandID.COMMAND_5025 , 
				SecurableCommandID.COMMAND_5026 , 
				SecurableCommandID.COMMAND_5027 , 
				SecurableCommandID.COMMAND_5028 , 
				SecurableCommandID.COMMAND_5029 , 
				SecurableCommandID.COMMAND_5030 , 
				SecurableCommandID.COMMAND_5031 , 
				SecurableCommandID.COMMAND_5032 , 
				SecurableCommandID.COMMAND_5033 , 
				SecurableCommandID.COMMAND_5034 , 
				SecurableCommandID.COMMAND_5035 , 
				SecurableCommandID.COMMAND_5036 , 
				SecurableCommandID.COMMAND_5037 , 
				SecurableCommandID.COMMAND_5038 , 
				SecurableCommandID.COMMAND_5039 , 
				SecurableCommandID.COMMAND_5040 , 
				SecurableCommandID.COMMAND_5041 , 
				SecurableCommandID.COMMAND_5042 , 
				SecurableCommandID.COMMAND_5043 , 
				SecurableCommandID.COMMAND_5044 , 
				SecurableCommandID.COMMAND_5045 , 
				SecurableCommandID.COMMAND_5046 , 
				SecurableCommandID.COMMAND_5047 , 
				SecurableCommandID.COMMAND_5048 , 
				SecurableCommandID.COMMAND_5049 
			};

		/// <summary>
		/// Replacement set for MAX_ADMIN_USER, added whole in place of whatever the caller was
		/// granted.
		/// </summary>
		public static SecurableCommandID[] AdministratorLicencePermissions = 
			new SecurableCommandID[]
		{
			SecurableCommandID.SEC_ADD_ADMIN_USER
		};
	}
}
