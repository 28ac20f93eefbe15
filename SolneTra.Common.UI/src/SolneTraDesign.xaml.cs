/*
 * Code-behind for a XAML-defined design object that exposes one shared instance, created when the
 * type is first used. It also holds a static dictionary loaded from Styles/Icons.xaml in this
 * assembly.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.Win32;

namespace SolneTra.Common.UI
{
    using System;
    using System.Windows;

    /// <summary>
    /// Interaction logic for SolneTraDesign.xaml
    /// </summary>
    public partial class SolneTraDesign
    {
        #region Singleton

        /// <summary>
        /// Setting Source loads the XAML during static initialization, so a missing or broken
        /// Icons.xaml fails when the type is first touched.
        /// </summary>
        internal static readonly ResourceDictionary IconAccentResources = new ResourceDictionary { Source = new Uri("pack://application:,,,/SolneTra.Common.UI;component/Styles/Icons.xaml") };

        private static readonly SolneTraDesign _instance = new SolneTraDesign();
        /// <summary>
        /// Static instance of this class
        /// </summary>
        public static SolneTraDesign Instance => _instance;

        #endregion Singleton

        /// <summary>
        /// The constructor is public, so further instances can be created besides Instance.
        /// </summary>
        public SolneTraDesign()
        {
            InitializeComponent();
        }
    }
}
