/*
 * Wraps HandyControl's Growl so each notification is a GrowlInfo carrying the message and a wait
 * time, defaulting to 2. The plain variants post to the active Growl parent. The Global variants
 * show desktop-level notifications and swallow any exception thrown by Growl.
 */
using System;
using HandyControl.Controls;
using HandyControl.Data;

namespace Ride.view;

public static class Toast
{
    public static void Waring(string msg, int waitTime = 2)
    {
        Growl.Warning(Gen(msg, waitTime));
    }
    
    public static void Success(string msg, int waitTime = 2)
    {
        Growl.Success(Gen(msg, waitTime));
    }
        
    public static void Error(string msg, int waitTime = 2)
    {
        Growl.Error(Gen(msg, waitTime));
    }
        
    public static void Info(string msg, int waitTime = 2)
    {
        Growl.Info(Gen(msg, waitTime));
    }


    /// <summary>
    /// Any exception from Growl is caught and dropped here, so a failed global toast never reaches
    /// the caller.
    /// </summary>
    public static void WaringGlobal(string msg, int waitTime = 2)
    {
        try
        {
            Growl.WarningGlobal(Gen(msg, waitTime));
        }
        catch (Exception)
        {
        }
    }
    
    public static void SuccessGlobal(string msg, int waitTime = 2)
    {
        try
        {
            Growl.SuccessGlobal(Gen(msg, waitTime));
        }
        catch (Exception)
        {
        }
    }
        
    public static void ErrorGlobal(string msg, int waitTime = 2)
    {
        try
        {
            Growl.ErrorGlobal(Gen(msg, waitTime));
        }
        catch (Exception)
        {
        }
    }
        
    public static void InfoGlobal(string msg, int waitTime = 2)
    {
        try
        {
            Growl.InfoGlobal(Gen(msg, waitTime));
        }
        catch (Exception)
        {
        }
    }
    
    
    
    /// <summary>
    /// Every public method builds its GrowlInfo through this helper, so the default wait time is
    /// set in one place.
    /// </summary>
    private static GrowlInfo Gen(string msg, int waitTime = 2)
    {
        return new GrowlInfo
        {
            Message = msg,
            WaitTime = waitTime
        };
    }
}
