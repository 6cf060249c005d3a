/*
 * Declares COM interop interfaces for the Office command bar and its controls collection,
 * identified by their GUIDs and marked with TypeIdentifier so they are type-equivalent to the
 * Office types. Only Add and the Controls getter are declared; the placeholder methods keep the
 * vtable slot order so these members are reached at their true positions.
 */
using System;
using Accessibility;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;

namespace Microsoft.Office.Core
{
    [TypeIdentifier]
    [Guid("000C0306-0000-0000-C000-000000000046")]
    [DefaultMember("Item")]
    [ComImport]
    public interface CommandBarControls : _IMsoDispObj, IEnumerable
    {
        #region Methods

        /// <summary>
        /// Reserves two vtable slots ahead of Add.
        /// </summary>
        void _VtblGap1_2();

        [DispId(1610809344)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CommandBarControl Add([Optional, In, MarshalAs(UnmanagedType.Struct)] object Type, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Id, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Parameter, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Before, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Temporary);

        #endregion Methods
    }

    [TypeIdentifier]
    [Guid("000C0304-0000-0000-C000-000000000046")]
    [ComImport]
    public interface CommandBar : _IMsoOleAccDispObj, IAccessible
    {
        /// <summary>
        /// Reserves twenty-six vtable slots ahead of the Controls getter.
        /// </summary>
        void _VtblGap1_26();

        /// <summary>
        /// A collection of all of the CommandBarControl objects in the command bar
        /// </summary>
        CommandBarControls Controls
        {
            [DispId(1610874883)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }


    }
}
