using System;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Serialization;

using Evritra.TVT.Core.Logging;

namespace Evritra.MCP.Core.Message
{
	/// <summary>
	/// Display record of one message for one user. Equality covers all four fields, with the user
	/// name compared case-insensitively.
	/// </summary>
	[Serializable]
	public class CMessagePolicy : ISerializable
	{		


		#region Instance Variables


		/// <summary>
		/// UserName (user id) associated with a particular local profile
		/// </summary>
		string m_UserName;
		/// <summary>
		/// The local date when the message was last shown.
		/// </summary>
		DateTime?	m_LastShown;
		/// <summary>
		/// How many time the message has been shown.
		/// </summary>
		long m_ShowCount;
		/// <summary>
		/// True means the message is suppressed. In other words,
		/// don't show the message. Otherwise the message can be shown.
		/// </summary>
		bool m_bDontShowAgain;

		#endregion	// Instance Variables

		#region Operator Overrides

		/// <summary>
		/// Two nulls are equal and a null never equals a non-null. Casting to object is required
		/// because "op1 == null" would call this same operator and recurse forever.
		/// </summary>
		public static bool operator== (CMessagePolicy op1, CMessagePolicy op2)
		{
			bool result = true;

			if (	((object)op1 == null && (object)op2 != null) || 
				((object)op1 != null && (object)op2 == null))
			{
				result = false;
			}
			else if((object)op1 != null)
			{
				// User names are compared ordinal and case-insensitive, so "Bob" and "BOB" match.
				// LastShown values match when both are null or both hold the same DateTime.
				if(EqualsIgnoreCase(op1.m_UserName, op2.m_UserName) &&
					op1.m_bDontShowAgain == op2.m_bDontShowAgain &&
					op1.m_ShowCount == op2.m_ShowCount &&
					Nullable.Equals(op1.m_LastShown, op2.m_LastShown))
				{
					result = true;
				}
				else
				{
					result = false;
				}
			}

			return result;
		}
		public static bool operator!= (CMessagePolicy op1, CMessagePolicy op2)
		{
			bool result = true;

			// This calls the overloaded ==, so != is always its exact negation, nulls included.
			if(op1 == op2)
			{
				result = false;
			}
			
			return result;
		}
		#endregion	// Operator Overrides

		#region Accessors

		/// <summary>
		/// So we know which user this belongs to.
		/// </summary>
		public string UserName
		{
			get
			{
				return m_UserName;
			}
			set
			{
				m_UserName = value;
			}
		}
		public DateTime? LastShown
		{
			get
			{
				if (!m_LastShown.HasValue)
					return null;
				else
					return m_LastShown.Value; 
			}
			set 
			{
				m_LastShown = value; 
			}
		}

		/// <summary>
		/// True means the message should not be shown again.
		/// </summary>
		public bool DoNotShowAgain
		{
			get
			{
				return m_bDontShowAgain;
			}
			set
			{
				m_bDontShowAgain = value;
			}
		}

		/// <summary>
		/// Number of times a message has been displayed.
		/// </summary>
		public long ShowCount
		{
			get
			{
				return m_ShowCount;
			}
			set
			{
				m_ShowCount = value;
			}
		}

		#endregion // Accessors

		#region Constructors
		/// <summary>
		/// Parameterless ctor. Zero out the local variables so we can tell
		/// later on if they're initialized w/meaningful values or not.
		/// </summary>
		public CMessagePolicy() 
		{
            m_LastShown = null;
			// An empty name rather than null. The counters keep their defaults of zero and false.
			m_UserName = "";
		}
		/// <summary>
		/// Copy constructor.
		/// </summary>
		public CMessagePolicy(CMessagePolicy message)
		{
			if (message != null)
			{
				m_UserName = message.m_UserName;
				m_bDontShowAgain = message.m_bDontShowAgain;
				m_LastShown = message.m_LastShown;
				m_ShowCount = message.m_ShowCount;
			}
			else
			{
				CLog.writeError("Null Argument: message", "CMessagePolicy.Copy Constructor");
				throw new ArgumentNullException("message", "CMessagePolicy copy constructor");
			}
		}
		#endregion // Constructors

		#region ISerializable Interface Implementation

		/// <summary>
		/// Every exception is caught and logged here, including the null-info case thrown just
		/// below, so a failure leaves the stream without these values instead of stopping
		/// serialization.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			try
			{
				if(info != null)
				{
					info.AddValue ("m_UserName", m_UserName);
					info.AddValue ("m_bDontShowAgain", m_bDontShowAgain);
					// This is stored as a nullable DateTime. The deserialization constructor casts
					// it back to DateTime?.
					info.AddValue ("m_LastShown", m_LastShown);
					info.AddValue ("m_ShowCount", m_ShowCount);
				}
				else
				{
					CLog.writeError("Null Argument: info", "CMessagePolicy.GetObjectData");
					throw new System.ArgumentNullException("info", "in CMessagePolicy.GetObjectData");
				}
			}
			catch (ArgumentNullException e)
			{
				CLog.writeException("ArgumentNullException", "GetObjectData", e);
			}
			catch (InvalidCastException e)
			{
				CLog.writeException("InvalidCastException", "GetObjectData", e);
			}
			catch (SerializationException e)
			{
				CLog.writeException("SerializationException", "GetObjectData", e);
			}
			catch (Exception e)
			{
				CLog.writeException("Exception", "GetObjectData", e);
			}
		}
		#endregion // ISerializable Interface Implementation

        /// <summary>
        /// Any object that is not a CMessagePolicy becomes null through "as", so it is equal only
        /// when this instance is also null, which cannot happen on an instance call.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool bEqual = false;

            if (this == (obj as CMessagePolicy))
            {
                bEqual = true;
            }

            return bEqual;
        }

        /// <summary>
        /// Every instance returns the same hash, which stays consistent with case-insensitive name
        /// equality. The cost is that hashed collections put all policies in one bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

		/// <summary>
		/// Update the local variables with the values from the new message.
		/// </summary>
		/// <param name="newPolicy">The new message policy.</param>
		/// <returns>True if they could be updated; False otherwise.</returns>
		public bool UpdatePolicy(CMessagePolicy newPolicy)
		{
			bool result = false;
			try
			{
				if (newPolicy != null)
				{
					ShowCount = newPolicy.ShowCount;
					LastShown = newPolicy.LastShown;
					DoNotShowAgain = newPolicy.DoNotShowAgain;
					result = true;
				}
				else
				{
					CLog.writeError("ArgumentNull: newPolicy", "UpdatePolicy");
					throw new ArgumentNullException("newPolicy", "in CMessagePolicy.UpdatePolicy");
				}
			}
			catch (Exception e)
			{
				CLog.writeException("Exception", "UpdatePolicy", e);
			}
			return result;
		}
		/// <summary>
		/// Reset the message policy.
		/// </summary>
		public bool Reset()
		{
			bool result = false;
			DoNotShowAgain = false;
			LastShown = null;
			ShowCount = 0;
			result = true;
			return result;
		}
		#region Deserialization Constructor

        /// <summary>
        /// Entries are matched by name, so unknown names are ignored and missing ones keep their
        /// defaults: a null name, zero, false and null. A cast failure is logged, and the fields
        /// read before it keep their values.
        /// </summary>
        protected CMessagePolicy(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            try
            {
                SerializationInfoEnumerator enumerator = info.GetEnumerator();

                while (enumerator.MoveNext())
                {
                    switch (enumerator.Name)
                    {
                        case "m_UserName":
                            m_UserName = (string)enumerator.Value;
                            break;

                        case "m_bDontShowAgain":
                            m_bDontShowAgain = (bool)enumerator.Value;
                            break;

                        case "m_LastShown":
                            m_LastShown = (DateTime?)enumerator.Value;
                            break;

                        case "m_ShowCount":
                            m_ShowCount = (long)enumerator.Value;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                CLog.writeException("Exception deserializing CMessagePolicy object", "CMessagePolicy constructor", e);
            }
        }

		#endregion
		#region Private Helper Methods

		private static bool EqualsIgnoreCase(string str1, string str2)
		{
			return 0 == string.Compare (str1, str2, System.StringComparison.OrdinalIgnoreCase);
		}
		#endregion // Private Helper Methods

	}
}
