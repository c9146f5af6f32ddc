/*
 * Names five input value kinds, from String to UDouble, with no behaviour of its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PrivoNex.App;

namespace Pulse.User_Controls
{
    public enum InputTypes
    {
        String,
        Int,
        UInt,
        Double,
        UDouble
    }
}
