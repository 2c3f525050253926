/*
 * Handler type taking a forceDrop flag and a bool callback for when handling finishes.
 */
using System;

namespace TorveLix.Perudo.PerudoServices
{
    public delegate
    void GameToResumeHandler( bool forceDrop, Action<bool> onHandled );
}
