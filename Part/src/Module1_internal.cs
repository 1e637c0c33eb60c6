/*
 * Static start-up and shut-down state, each field marked FixedAddressValueType so that its address
 * never moves. wk and wu gate aow, aoi through aol reset the state fields, xp holds the raw
 * GCHandle that apg rebuilds, and xq counts apm users.
 */
using System;
using System.Runtime.CompilerServices;

internal unsafe partial class Module1
{
    [FixedAddressValueType]
    internal static int wk;
    
    [FixedAddressValueType]
    internal static e.Progress.State wn;
    
    [FixedAddressValueType]
    internal static bool wp;
    
    [FixedAddressValueType]
    internal static e.Progress.State ws;
    
    [FixedAddressValueType]
    internal static int wu;
    
    [FixedAddressValueType]
    internal static e.Progress.State wx;
    
    [FixedAddressValueType]
    internal static e.Progress.State xa;
    
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;
    
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;
    
    [FixedAddressValueType]
    internal static void* xp;
    
    [FixedAddressValueType]
    internal static int xq;
}
