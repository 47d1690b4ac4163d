/*
 * A security subject with the list of groups it belongs to. Cloning is shallow, so a clone shares
 * the same group list.
 */
using System;
using System.Collections;

using AAASecurity.Audit;

namespace AAASecurity
{
    public class User : SecuritySubject, ICloneable
    {
        // List of groups, to which the User belongs
        private readonly ArrayList _groups =
            new ArrayList();

        public ArrayList Groups
        {
            get { return _groups; }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
