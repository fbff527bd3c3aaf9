/*
 * Contract to run an Action, returning success with exception and code outputs.
 */
using System;

namespace App
{
    internal interface IActionRunner
    {
        bool TryRun(Action action, out Exception exception, out int code);
    }
}
