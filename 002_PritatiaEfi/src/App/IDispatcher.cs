/*
 * Runs a given action through whatever dispatch context an implementation chooses.
 */
using System;
namespace Pritatia.Efi.App
{
    public interface IDispatcher
    {
        void Invoke(Action action);
    }
}
