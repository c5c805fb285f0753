using QuasaLor.App.Channels;
using QuasaLor.Core.Licensing;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Windows.System;
using Windows.UI;

namespace QuasaLor.App.Shell;

/// <summary>
/// The one window the app has: the channel column, the channels, and the licence
/// screens over them.
/// </summary>
internal sealed class MainWindow : Window
{
	private const string FeedbackBoard = "https://feedback.example/board";

	private const int TrialDays = 7;

	private readonly WindowChrome _chrome;
	private readonly ChannelColumn _column;
	private readonly ChannelHost _channels;
	private readonly ShellView _view;
	private readonly AppServices _services;
	private readonly PainelRoot _root;

	/// <summary>What ends the app, from the tray menu and from closing the window.</summary>
	public Action Quit { get; init; }

	/// <summary>Opens Settings, from its rail button and from Ctrl+,.</summary>
	public Action OpenSettings { get; init; }

	/// <summary>
	/// Whether closing the window puts it away in the tray rather than quitting the app.
	/// </summary>
	public Func<bool> ClosesToTray { get; init; } = () => false;

	public MainWindow(AppServices services)
	{
		Title = "QuasaLor";
		_services = services;
		services.WindowId = AppWindow.Id;

		_channels = new ChannelHost((Channel channel) => Make(channel, services));
		// Settings is reached through a lambda because OpenSettings is an init property and is set
		// only after this constructor returns. Until then the ?. makes the button do nothing.
		_column = new ChannelColumn(Channel.Home, () => OpenSettings?.Invoke(), OpenFeedback,
			() => _column?.Select(Channel.Disks));
		_column.SelectionChanged += _channels.Show;

		// Channels deep-link through the column, so its selection stays the one shown.
		services.Open = (Channel channel) =>
		{
			_column.Select(channel);
			_column.FocusSelected();
		};

		// The handler was attached after the column already held Home, so the first channel is
		// shown here by hand.
		_channels.Show(_column.Selection);

		ShellView view = new(_column, _channels);
		_view = view;

		foreach (Channel channel in ChannelInfo.All)
		{
			AddShortcut(view, channel);
		}

		AddSettingsShortcut(view);
		// Hidden keeps the accelerators working without showing their key tips.
		view.KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;

		// The root owns the painel's layers; the licence screens go on top of it.
		_root = new PainelRoot(view);
		Content = _root;

		LicenceScreens screens = services.LicenceScreens = new LicenceScreens(_root, services);

		services.Gate.Present = (PaywallReason reason, Action resume) => screens.Blocked(reason, resume);

		// Trial status in the column, refreshed whenever the licence changes.
		services.Licence.Changed += ShowTrial;
		ShowTrial();

		// Whenever the window becomes active again, the root is made current and the
		// services are told.
		Activated += (_, args) =>
		{
			// Activated also fires on deactivation. Only gaining focus should reach the root and
			// the services.
			if (args.WindowActivationState == WindowActivationState.Deactivated)
			{
				return;
			}

			_root.MakeCurrent();
			services.WindowReactivated();
		};

		_chrome = new WindowChrome(this, view.Band, hasMinimum: true);
		_chrome.Center(WindowSizing.DefaultWidth, WindowSizing.DefaultHeight);

		// Closing the window is never let through: it either goes to the tray or
		// quits the app.
		AppWindow.Closing += (AppWindow window, AppWindowClosingEventArgs args) =>
		{
			// The close is cancelled before either branch, so the window is never destroyed.
			// Hiding keeps it alive for ShowAgain, and Quit decides how the app ends.
			args.Cancel = true;

			if (ClosesToTray())
			{
				window.Hide();
			}
			else
			{
				Quit?.Invoke();
			}
		};

		// The disk gauge is read now and every 30 seconds after.
		ReadDisk();

		// The timer is a field initializer, so it already exists when the constructor body runs,
		// even though it is declared further down.
		_diskTimer.Tick += (object _, object _) => ReadDisk();
		_diskTimer.Start();
	}

	/// <summary>
	/// Shows the trial's days left in the column, with the price and the action that
	/// buys or ends the trial, and opens the end-of-trial screen once.
	/// </summary>
	private void ShowTrial()
	{
		LicenceScreens screens = _services.LicenceScreens;
		LicenceController licence = _services.Licence;

		(int, int)? trial = licence.Status switch
		{
			LicenceStatus.Trial status => (status.DaysLeft, TrialDays),
			LicenceStatus.Lapsed => (0, TrialDays),
			_ => null,
		};

		// The price and the action are delegates, so the currency setting and the licence status
		// are read when they are used, not when this runs.
		_column.SetTrial(trial, () => LicenceText.Price(_services.Settings.PriceCurrency), () =>
		{
			// The status is checked at click time, because the licence may have changed since the
			// trial row was drawn.
			if (licence.Status is LicenceStatus.Lapsed)
			{
				screens.EndOfTrial();
				return;
			}

			screens.Blocked(PaywallReason.Buy, null);
		});

		// This runs at start-up and on every licence change. Showing the screen only once is left
		// to LicenceScreens.
		screens.OpenEndOfTrialOnce();
	}

	/// <summary>
	/// Whether the window is on screen and in use: in front, or showing Junk or
	/// Leftovers.
	/// </summary>
	public bool IsInUse
	{
		get
		{
			// Junk and Leftovers count as in use even when the window is behind others, as long as
			// it is visible.
			return AppWindow.IsVisible && (_chrome.IsForeground || _column.Selection is Channel.Junk or Channel.Leftovers);
		}
	}

	/// <summary>Brings a channel up, deep-linking from a feature's tray row.</summary>
	public void Open(Channel channel) => _services.Open?.Invoke(channel);

	/// <summary>Puts a window the setting keeps running away back where it was.</summary>
	public void ShowAgain() => _chrome.Show();

	// Refreshes the disk gauge.
	private readonly DispatcherTimer _diskTimer = new() { Interval = TimeSpan.FromSeconds(30) };

	/// <summary>
	/// Reads the system drive's free space, and how many removable drives are ready,
	/// into the column's gauge. A drive that cannot be read leaves the gauge as it was.
	/// </summary>
	private void ReadDisk()
	{
		try
		{
			// The system drive is the root of the system directory, for example "C:\" from
			// "C:\Windows\system32".
			DriveInfo drive = new(Path.GetPathRoot(Environment.SystemDirectory)!);
			int removableCount = DriveInfo.GetDrives().Count(drive => drive.DriveType == DriveType.Removable && drive.IsReady);
			// The reading is built only after every read succeeds. If any read throws, the gauge
			// keeps its previous value.
			_column.Disk = new ChannelDiskReading(drive.AvailableFreeSpace, drive.TotalSize, drive.VolumeLabel, removableCount);
		}
		catch (IOException) { }
		catch (UnauthorizedAccessException) { }
	}

	private static FrameworkElement Make(Channel channel, AppServices services) => channel switch
	{
		Channel.Home => new HomeChannel(services),
		Channel.Junk => services.Junk,
		Channel.Lens => services.Lens,
		Channel.Large => services.Large,
		Channel.Apps => new AppsChannel(services),
		Channel.Leftovers => services.Leftovers,
		Channel.Trash => services.Trash,
		Channel.Updates => new UpdatesChannel(services),
		Channel.Duplicates => new DuplicatesChannel(services),
		Channel.Startup => new StartupChannel(services),
		Channel.TuneUp => new TuneUpChannel(services),
		Channel.Disks => new DisksChannel(services),
		_ => new ChannelPlaceholder(channel),
	};

	/// <summary>
	/// A channel's shortcut key selects it, unless a licence screen or the tour is
	/// showing.
	/// </summary>
	private void AddShortcut(UIElement view, Channel channel)
	{
		(VirtualKey key, VirtualKeyModifiers modifiers) = ChannelInfo.Shortcut(channel);

		KeyboardAccelerator accelerator = new()
		{
			Key = key,
			Modifiers = modifiers,
		};

		accelerator.Invoked += (_, args) =>
		{
			// Nothing is selected from behind a licence screen or the tour.
			if (_root.Layer.IsShowing || _view.InTour)
			{
				return;
			}

			// Handled is set only when the key acts. A key blocked by a licence screen or the tour
			// falls through to whatever is on top.
			args.Handled = true;
			_column.Select(channel);
			_column.FocusSelected();
		};

		view.KeyboardAccelerators.Add(accelerator);
	}

	/// <summary>
	/// Ctrl+Comma opens Settings, under the same conditions as a channel's key above.
	/// </summary>
	private void AddSettingsShortcut(UIElement view)
	{
		KeyboardAccelerator accelerator = new()
		{
			Key = (VirtualKey)188, // VK_OEM_COMMA
			Modifiers = VirtualKeyModifiers.Control,
		};

		accelerator.Invoked += (_, args) =>
		{
			if (_root.Layer.IsShowing || _view.InTour)
			{
				return;
			}

			args.Handled = true;
			OpenSettings?.Invoke();
		};

		view.KeyboardAccelerators.Add(accelerator);
	}

	/// <summary>Hands the walk-through the channel area.</summary>
	public void ShowOnboarding(OnboardingView tour)
	{
		_view.ShowTour(tour);
		// The tour is attached to the band after ShowTour has put it in place.
		tour.Attach(_view.Band);
	}

	/// <summary>
	/// Puts the walk-through away and lands in Home, starting a smart scan when asked.
	/// </summary>
	public void EndOnboarding(bool scan)
	{
		_view.EndTour();

		// The selection is moved to Home explicitly, whatever was selected before the tour, and
		// focus follows it.
		_column.Select(Channel.Home);
		_column.FocusSelected();

		if (scan)
		{
			_services.SmartScan?.Invoke();
		}
	}

	/// <summary>Opens the feedback board in the default browser.</summary>
	private static void OpenFeedback() => Process.Start(new ProcessStartInfo(FeedbackBoard) { UseShellExecute = true });
}
