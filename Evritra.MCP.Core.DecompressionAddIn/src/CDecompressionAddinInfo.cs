/*
 * Describes one add-in as a DLL path plus a class name and gives it value equality. Two instances
 * are equal when both strings match ordinally. Two nulls count as equal and a single null as
 * unequal. != negates ==, and Equals delegates to ==.
 */
using System;

namespace Evritra.MCP.Core.DecompressionAddIn
{
    public class CDecompressionAddinInfo 
    {
        private string m_PathToDLL;
        private string m_ClassName;

        public static bool operator ==(CDecompressionAddinInfo op1, CDecompressionAddinInfo op2)
        {
            bool retVal = true;

            // True when both operands are null or both are non-null. A mix falls through to the
            // else branch and gives false.
            if (object.ReferenceEquals(op1, null) == object.ReferenceEquals(op2, null))
            {
                if (!object.ReferenceEquals(op1, null))
                {
                    if (op1.m_PathToDLL != op2.m_PathToDLL ||
                        op1.m_ClassName != op2.m_ClassName)
                    {
                        retVal = false;
                    }
                }
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        public static bool operator != (CDecompressionAddinInfo op1, CDecompressionAddinInfo op2)
        {
            bool retVal = false;

            if (!(op1 == op2))
            {
                retVal = true;
            }

            return retVal;
        }

        public string pathToDll
        {
            get
            {
                return m_PathToDLL;
            }
            set
            {
                m_PathToDLL = value;
            }
        }

        public string className
        {
            get
            {
                return m_ClassName;
            }
            set
            {
                m_ClassName = value;
            }
        }

        public CDecompressionAddinInfo()
        {
            m_ClassName = "";
            m_PathToDLL = "";
        }

        /// <summary>
        /// A null config throws NullReferenceException when its fields are read.
        /// </summary>
        public CDecompressionAddinInfo(CDecompressionAddinInfo config)
        {
            m_ClassName = config.m_ClassName;
            m_PathToDLL = config.m_PathToDLL;
        }

        public override bool Equals(Object obj)
        {
            // An obj of another type throws InvalidCastException in the cast. A null obj compares
            // as unequal, because this is never null.
            return this == (CDecompressionAddinInfo)obj;
        }

        public override int GetHashCode()
        {
            // A constant hash stays consistent with Equals for any pair of field values, but every
            // instance lands in the same hash bucket.
            return 0;
        }
    }
}
