/*
 * Drives ScreenNavigationService with only an event aggregator, and watches the ChangeViewEvents
 * it publishes to the shell. ClientScreen records the options it is initialised with and accepts
 * or refuses according to its Accepts field. Showing is the view in the last published event. The
 * tests trace the stack of shown views through forward, back, replace and refused navigation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI;
using SolneTra.Common.UI.Events;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Common.UI.Services;
using Xunit;

namespace SolneTra.Tests.CommonUI
{
    public class ScreenNavigationServiceTests
    {
        /// <summary>
        /// ClientScreen stands in for a screen that must initialise before it is shown.
        /// InitialiseAsync returns Accepts as its answer.
        /// </summary>
        private class ClientScreen : Screen, IInitialisableScreen
        {
            public bool Accepts = true;
            public IDictionary<InitialiseOption, object> Options;

            public Task<bool> InitialiseAsync(IDictionary<InitialiseOption, object> initliseOptions)
            {
                Options = initliseOptions;
                return Task.FromResult(Accepts);
            }
        }

        private readonly Catcher<ChangeViewEvent> shell = new Catcher<ChangeViewEvent>();
        private readonly IScreenNavigationService navigation;
        private readonly Screen home = new Screen();

        public ScreenNavigationServiceTests()
        {
            var events = new EventAggregator();
            events.Subscribe(shell);
            var container = new CompositionContainer(new TypeCatalog(typeof(ScreenNavigationService)));
            var batch = new CompositionBatch();
            batch.AddExportedValue<IEventAggregator>(events);
            container.Compose(batch);
            navigation = container.GetExportedValue<IScreenNavigationService>();
        }

        /// <summary>
        /// Last throws if nothing has been published yet, so read this only after a navigation.
        /// </summary>
        private Screen Showing => shell.Received.Last().View;

        [Fact]
        public async Task BackAndHome_WalkTheStackOfShownViews()
        {
            var list = new Screen();
            var client = new ClientScreen();
            await navigation.SetHomeViewAsync(home);
            Assert.True(navigation.IsHomeScreen);
            await navigation.NavigateToViewAsync(list, "Clients");
            Assert.Equal("SolneTra - Clients", shell.Received.Last().Caption);
            await navigation.NavigateToViewAsync(client);
            Assert.True(navigation.IsPreviousViewOfType(typeof(Screen)));
            Assert.Null(client.Options);

            // Back pops the client and shows the list. Home is still below it, so going back is
            // still possible.
            Assert.Same(list, await navigation.NavigateBackAsync());
            Assert.Same(list, Showing);
            Assert.True(navigation.CanGoBack);
            Assert.False(navigation.IsHomeScreen);

            // Replacing the list with the client leaves home and client on the stack. One step
            // back reaches home, and a further back from home throws.
            await navigation.NavigateToViewAsync(client, replaceCurrentView: true);
            Assert.Same(home, await navigation.NavigateBackAsync());
            Assert.True(navigation.IsHomeScreen);
            await Assert.ThrowsAsync<InvalidOperationException>(() => navigation.NavigateBackAsync());
        }

        [Fact]
        public async Task ScreenThatFailsToInitialise_SendsTheUserHome()
        {
            // The client is set to refuse, so the navigation returns and stays at home. The screen
            // still received the very options dictionary, but no event showed it and nothing was
            // pushed.
            await navigation.SetHomeViewAsync(home);
            var options = new Dictionary<InitialiseOption, object> { { InitialiseOption.ClientId, 7 } };
            var client = new ClientScreen { Accepts = false };

            Assert.Same(home, await navigation.NavigateToViewAsync(client, "Client", initliseOptions: options));
            Assert.Same(options, client.Options);
            Assert.Same(home, Showing);
            Assert.DoesNotContain(shell.Received, x => x.View == client);
            Assert.False(navigation.CanGoBack);

            // The same screen and options succeed once Accepts is true.
            client.Accepts = true;
            Assert.Same(client, await navigation.NavigateToViewAsync(client, "Client", initliseOptions: options));
            Assert.Same(client, Showing);
            Assert.True(navigation.IsViewCurrentlyDisplayed(typeof(ClientScreen)));
        }
    }
}
