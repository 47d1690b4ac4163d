/*
 * Selects objects by runtime Type through a DbManager: all of a type, one by key values, or a list
 * given a second Type and keys.
 */
using System;
using System.Collections;
using BLToolkit.Data;

namespace Belvinix.Core.Data.Access.Base
{
    public interface ISelectExtendable
    {
        IList SelectExtendable(DbManager db, Type type, Type top, params object[] keys);
        IList SelectExtendable(DbManager db, Type type);
        object SelectExtendable(DbManager db, Type type, params object[] keys);
    }
}
