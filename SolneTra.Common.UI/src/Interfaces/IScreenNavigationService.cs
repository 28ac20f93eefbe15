/*
 * Navigation contract with a home view and backward navigation: screens are opened by instance or
 * by type, with an optional caption, an option to replace the current view, and InitialiseOption
 * values matching what IInitialisableScreen receives. CanGoBack and IsHomeScreen report where
 * navigation stands, and the type checks test the current and previous views.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using System.Collections.Generic;
using SolneTra.Domain;

namespace SolneTra.Common.UI.Interfaces
{
    public interface IScreenNavigationService
    {
        bool CanGoBack { get; }
        bool IsHomeScreen { get; }

        Task<Screen> NavigateToHomeViewAsync();

        Task<Screen> NavigateBackAsync();

        Task<Screen> NavigateToViewAsync(Screen view, string caption = null, bool replaceCurrentView = false, IDictionary<InitialiseOption, object> initliseOptions = null);

        Task<Screen> NavigateToViewAsync<T>(string caption = null, IDictionary<InitialiseOption, object> initliseOptions = null) where T : Screen;

        Task<Screen> NavigateToViewAsync<T>(IDictionary<InitialiseOption, object> initliseOptions) where T : Screen;

        Task<Screen> SetHomeViewAsync<T>() where T : Screen;

        Task<Screen> SetHomeViewAsync(Screen screen);

        Task NavigateToViewAsync(ModuleType view, int id);

        bool IsViewCurrentlyDisplayed(Type view);

        bool IsPreviousViewOfType(Type view);

        void Clear();
    }
}
