// Stand-in for the user32 functions the native code called: SendMessageW delivers a
// message synchronously to the WinForms control that owns the window handle and returns
// its answer; CheckMenuItem/EnableMenuItem work on the menu items (Tag = command id)
// under an HMENU, an index into the table of registered menus.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

internal partial class Module1
{
	private static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
	private static readonly List<ToolStripItem> menus = new List<ToolStripItem>();

	internal static unsafe int SendMessageW(HWND__* hWnd, uint Msg, uint wParam, int lParam)
	{
		return SendMessageW((int)hWnd, (int)Msg, (int)wParam, lParam);
	}

	internal static int SendMessageW(int hWnd, int Msg, int wParam, int lParam)
	{
		Control ventana = Control.FromHandle((IntPtr)hWnd);
		if (ventana == null)
			return 0;
		object[] argumentos = { Message.Create(ventana.Handle, Msg, (IntPtr)wParam, (IntPtr)lParam) };
		wndProc.Invoke(ventana, argumentos);
		return (int)((Message)argumentos[0]).Result;
	}

	internal static unsafe HMENU__* RegistrarMenu(ToolStripItem menu)
	{
		menus.Add(menu);
		return (HMENU__*)menus.Count;
	}

	private static unsafe ToolStripItem BuscarMenu(HMENU__* hMenu, uint id)
	{
		Stack<ToolStripItem> pendientes = new Stack<ToolStripItem>();
		pendientes.Push(menus[(int)hMenu - 1]);
		while (pendientes.Count > 0)
		{
			ToolStripItem item = pendientes.Pop();
			if (item.Tag is int && (int)item.Tag == (int)id)
				return item;
			if (item is ToolStripDropDownItem)
				foreach (ToolStripItem hijo in ((ToolStripDropDownItem)item).DropDownItems)
					pendientes.Push(hijo);
		}
		return null;
	}

	// MF_CHECKED = 8; returns the previous state or -1 when the item is not there.
	internal static unsafe uint CheckMenuItem(HMENU__* hMenu, uint uIDCheckItem, uint uCheck)
	{
		ToolStripMenuItem item = BuscarMenu(hMenu, uIDCheckItem) as ToolStripMenuItem;
		if (item == null)
			return uint.MaxValue;
		uint anterior = item.Checked ? 8u : 0u;
		item.Checked = (uCheck & 8) != 0;
		return anterior;
	}

	// MF_GRAYED = 1, MF_DISABLED = 2; returns the previous state or -1 when the item is not there.
	internal static unsafe int EnableMenuItem(HMENU__* hMenu, uint uIDEnableItem, uint uEnable)
	{
		ToolStripItem item = BuscarMenu(hMenu, uIDEnableItem);
		if (item == null)
			return -1;
		int anterior = item.Enabled ? 0 : 1;
		item.Enabled = (uEnable & 3) == 0;
		return anterior;
	}
}
