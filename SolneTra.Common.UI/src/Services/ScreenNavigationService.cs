using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using SolneTra.Common.UI.Events;

namespace SolneTra.Common.UI.Services
{
    using System.Threading.Tasks;

    using SolneTra.Common.UI.Interfaces;
    using SolneTra.Domain;

    /// <summary>
    /// Encapsulates the logic for navigating between the various screens that are shown in the shell.   This 
    /// includes elements such as the native back/forward buttons of the windows frame, etc.
    /// </summary>
    [Export(typeof(IScreenNavigationService))]
    public class ScreenNavigationService : IScreenNavigationService
    {
        /// <summary>
        /// The list of views that will be used as the 'back buffer'
        /// </summary>
        private readonly Stack<Screen> views = new Stack<Screen>();

        private readonly IEventAggregator eventAggregator;

        private bool isHomeScreenSet;

        private const string EmptyQueue = "The navigation queue is empty, unable to navigate to the requested view.";

        /// <summary>
        /// Initialises an instance of the NavigationService class
        /// </summary>
        /// <param name="eventAggregator">An instance of the eventaggregator</param>
        [ImportingConstructor]
        public ScreenNavigationService(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Determines whether goBackCommand can be invoked
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                // The stack always contains the current view
                return this.views.Count > 1;
            }
        }

        /// <summary>
        /// Indicates if the current view being shown is the home view
        /// </summary>
        public bool IsHomeScreen
        {
            get
            {
                return this.isHomeScreenSet && this.views.Count == 1;
            }
        }

        /// <summary>
        /// Executes a backwards operation to the previously visited view
        /// </summary>
        public async Task<Screen> NavigateBackAsync()
        {
            // Going back needs a view left to show after the current one is popped, so a stack of
            // zero or one view is refused.
            if (this.views.Count <= 1)
            {
                throw new InvalidOperationException(EmptyQueue);
            }

            // The top of the stack is the current view; popping it exposes the previous one, which
            // stays on the stack as the new current view.
            this.views.Pop();
            var view = this.views.Peek();

          await  this.StartNavigationProcess(view, null);
            return view;
        }

        /// <summary>
        /// Executes a backwards operation to the home view
        /// </summary>
        public async Task<Screen> NavigateToHomeViewAsync()
        {
            if (this.views.Any() == false)
            {
                throw new InvalidOperationException(EmptyQueue);
            }

            // Pops down to the bottom entry only, so the first view pushed becomes current even
            // when no home screen was set.
            while (this.views.Count > 1)
            {
                this.views.Pop();
            }

            var view = this.views.First();
            await this.StartNavigationProcess(view, null);

            return view;
        }

        /// <summary>
        /// Executes a forwards operation to show a new view. 
        /// <para>The new view is pushed onto the views stack</para>
        /// </summary>
        /// <param name="view">The view to be shown</param>
        /// <param name="caption">The caption to updated the parent view with</param>
        /// <param name="replaceCurrentView">Determines whether the new view should replace the current view, i.e. take its place on the views stack</param>
        /// <param name="initliseOptions">Optional options used to initialise the view</param>
        public async Task<Screen> NavigateToViewAsync(Screen view, string caption = null, bool replaceCurrentView = false, IDictionary<InitialiseOption, object> initliseOptions = null)
        {
            // Popping on an empty stack throws InvalidOperationException, so replacing needs at
            // least one view already shown.
            if (replaceCurrentView)
            {
                // Pops the current view
                this.views.Pop();
            }

            // The view is pushed before initialisation so that a failed initialise is unwound by
            // going home, which discards it along with everything above the bottom entry.
            this.views.Push(view);
            // Initialisation runs only when options are supplied; a screen that is initialisable
            // but gets no options is shown without it.
            if (view is IInitialisableScreen && initliseOptions != null && !await (view as IInitialisableScreen).InitialiseAsync(initliseOptions))
            {
                // return to home
                return await this.NavigateToHomeViewAsync();
            }
            
            await this.StartNavigationProcess(view, caption);
            return view;
        }

        /// <summary>
        /// Executes a forwards operation to show a new view. 
        /// </summary>
        /// <typeparam name="T">The type of the view to be shown</typeparam>
        /// <param name="caption">The caption to updated the parent view with</param>
        /// <param name="initliseOptions">Optional options used to initialise the view</param>
        public async Task<Screen> NavigateToViewAsync<T>(string caption = null, IDictionary<InitialiseOption, object> initliseOptions = null) where T : Screen
        {
            // Resolved through the Caliburn.Micro IoC container, so the lifetime of the screen
            // (new or shared) depends on how T is registered.
            var view = IoC.Get<T>();
            return await this.NavigateToViewAsync(view, caption, initliseOptions: initliseOptions);
        }

        /// <summary>
        /// Same as the overload above with no caption.
        /// </summary>
        public async Task<Screen> NavigateToViewAsync<T>(IDictionary<InitialiseOption, object> initliseOptions) where T : Screen
        {
            return await this.NavigateToViewAsync<T>(null, initliseOptions);
        }
         
        /// <summary>
        /// Sets the home screen of the application
        /// </summary>
        /// <typeparam name="T">The screen to be shows as the home screen</typeparam>
        public async Task<Screen> SetHomeViewAsync<T>() where T : Screen
        {
            return await this.SetHomeViewAsync(IoC.Get<T>());
        }

        /// <summary>
        /// Starts the navigation process and publishes a navigation event
        /// </summary>
        /// <param name="view">The view to be displayed</param>
        /// <param name="caption">The caption for the scene</param>
        private async Task StartNavigationProcess(Screen view, string caption)
        {
            // A null view is still pushed by the callers but publishes no change event, so the
            // shell keeps showing its previous view.
            if (view != null)
            {
                await this.eventAggregator.PublishOnUIThreadAsync(new ChangeViewEvent(view, caption));
            }
        }

        /// <summary>
        /// Starts the navigation process and publishes a navigation event
        /// </summary>
        /// <param name="view">The view to be displayed</param>
        /// <param name="id">The client view being navigated to</param>
        public async Task NavigateToViewAsync(ModuleType view, int id)
        {
            // Does not touch the views stack; only publishes the client-view change for
            // subscribers to handle.
            await this.eventAggregator.PublishOnUIThreadAsync(new ChangeClientViewEvent(view, id));
        }

        /// <summary>
        /// Clears the views queue
        /// </summary>
        public void Clear()
        {
            while (this.views.Count > 0)
            {
                this.views.Pop();
            }

            // Clearing also drops the home flag, so IsHomeScreen stays false until
            // SetHomeViewAsync runs again.
            this.isHomeScreenSet = false;
        }

        /// <summary>
        /// Determines whether the specified view is currently being displayed on the screen
        /// </summary>
        /// <param name="view">The type of the view being checked for</param>
        /// <returns>True if the view is currently open</returns>
        public bool IsViewCurrentlyDisplayed(Type view)
        {
            // Compares the exact runtime type, so a subclass of the given type does not match.
            return this.views != null && this.views.Any() && this.views.Peek().GetType() == view;
        }

        /// <summary>
        /// Determins whether the previous view of the specified type<para>This is used within the viewmodel to determine how to setup user controls 
        /// based on whether or not a navigation event is backwards or forwards</para>
        /// </summary>
        /// <param name="view">The type of the view being checked for</param>
        /// <returns>True if the backvisible view is of the specified type</returns>
        public bool IsPreviousViewOfType(Type view)
        {
            if (this.views != null && this.views.Any())
            {
                // Stack enumeration runs from top to bottom, so index 0 is the current view and
                // index 1 is the one Back would return to.
                var viewsArray = this.views.ToList();
                if (viewsArray.Count > 1)
                {
                    return viewsArray[1].GetType() == view;
                }
            }

            return false;
        }

        public async Task<Screen> SetHomeViewAsync(Screen screen)
        {
            // Setting a home view discards all history, leaving the new home as the only entry on
            // the stack.
            if (this.views.Any())
            {
                this.Clear();
            }

            // Set before navigating so IsHomeScreen is already true when subscribers handle the
            // change event.
            this.isHomeScreenSet = true;
            return await this.NavigateToViewAsync(screen);
        }
    }
}
