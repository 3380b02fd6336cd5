/*
 * Keeps the endpoint console controls that the main window lays out on its canvas, together with
 * their saved left-to-right order and visibility. RebuildEndpointConsoleList creates one console
 * for each device the driver reports. It gives each console its slot in the saved order list,
 * building that list on first run, and its saved show flag. RefreshCanvas then places the shown
 * consoles side by side on the UI thread. During a drag, OnEndpointConsoleMoved takes a snapshot
 * of the canvas children sorted by X position. OnEndpointConsoleOrderdChanged then swaps
 * orderInCanvas with a neighbour the dragged console has passed and writes the new order back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TordaVan.Driver;
using TordaVan.Driver.DeviceInfo;
using TordaVan.UserControls.EndpointControl;

namespace TordaVan
{
    public partial class MainWindow
    {
        /// <summary>
        /// Every console built from the current device list, hidden ones included; hidden consoles
        /// stay in this list but are never added to the canvas.
        /// </summary>
        List<EndpointConsole> epConsoleList = new List<EndpointConsole>(); 
        /// <summary>
        /// Taken by RebuildEndpointConsoleList and RefreshCanvas so that a rebuild cannot clear or
        /// replace epConsoleList while the canvas loop is reading it.
        /// </summary>
        readonly object consoleListLock = new object();

        /// <summary>
        /// Horizontal slot width in pixels used when AlignConsole or a reorder snaps consoles into
        /// place, so slot i starts at i * 320; RefreshCanvas instead spaces consoles by each one's
        /// Width plus 10.
        /// </summary>
        public readonly int ControlGap = 320;

        /// <summary>
        /// Replaces epConsoleList with fresh consoles and reconciles the saved order list with the
        /// driver's device list, saving the order and any show flags it sets. It only builds the
        /// list; RefreshCanvas must run afterwards to put the consoles on screen.
        /// </summary>
        void RebuildEndpointConsoleList()
        {
            lock (consoleListLock)
            {
                // Existing consoles are dropped rather than updated, and every console below is a
                // new instance.
                epConsoleList.Clear();

                ///
                /// Rebuild epConsoleList by all device.
                ///

                List<JackDeviceInfo> allDeviceList = DriverInstance.getInstance().GetDeviceList();

                // Ensure the dev and OrderInCanvas are synchronized.
                List<string> finalOrder = DriverInstance.getInstance().LoadAllOrder();

                // An empty saved order is treated as a first run: the order follows the index in
                // the driver's device list, and show flags are computed and saved for every
                // device.
                if (finalOrder.Count == 0)
                {
                    Console.WriteLine("There have no order list. Build new one.");

                    // Build new one
                    for (int i = 0; i < allDeviceList.Count(); i++)
                    {
                        EndpointConsole epConsole = new EndpointConsole(allDeviceList[i]);
                        // On first run orderInCanvas is simply the device's index, so the order
                        // list appended below lines up with it one to one.
                        epConsole.orderInCanvas = i;

                        // Only Playback device can have license.
                        if ( allDeviceList[i].licenseCategoryList.Count > 1)
                        {
                            // isShow is only ever set to true in this branch; if neither this test
                            // nor the sibling search below sets it, it keeps the value the
                            // EndpointConsole constructor gave it.
                            epConsole.isShow = true;
                        }
                        else
                        {
                            // Similar to Earbuds case.
                            // We need to keep at least one console shown.
                            string epGuidStr = allDeviceList[i].usbDeviceInstanceID;
                            // Looks for another device with the same usbDeviceInstanceID; if such
                            // a sibling has more than one license category, this device is shown
                            // too. For example, with two endpoints of one USB device where only
                            // the first has two categories, both end up shown.
                            for (int u = 0; u < allDeviceList.Count(); u++)
                            {
                                if (u != i && allDeviceList[u].usbDeviceInstanceID.Equals(epGuidStr))
                                {
                                    if (allDeviceList[u].licenseCategoryList.Count > 1)
                                    {
                                        epConsole.isShow = true;
                                        // One matching sibling is enough, so the search stops
                                        // here.
                                        break;
                                    }
                                }
                            }
                        }

                        // Save isShow
                        DriverInstance.getInstance().SaveEndpointShow(allDeviceList[i].instanceID, epConsole.isShow);

                        // The console and its instanceID are both appended at index i, which keeps
                        // finalOrder[i] and orderInCanvas == i in step.
                        epConsoleList.Add(epConsole);
                        finalOrder.Add(allDeviceList[i].instanceID);
                    }

                    // Persists the new order so that later rebuilds take the else branch.
                    DriverInstance.getInstance().SaveAllOrder(finalOrder);
                }
                else
                {
                    Console.WriteLine("Order list exist.");

                    // A saved order exists. Known devices keep their saved index and unknown
                    // devices are appended at the end. Saved entries for devices that are no
                    // longer present keep their slots, so orderInCanvas values can have gaps.
                    for (int i = 0; i < allDeviceList.Count; i++)
                    {
                        EndpointConsole epConsole = new EndpointConsole(allDeviceList[i]);

                        // Add new device order
                        if (!finalOrder.Contains(allDeviceList[i].instanceID))
                        {
                            // A new device gets the next free slot; with 3 saved IDs it gets
                            // orderInCanvas 3 and becomes the fourth entry.
                            epConsole.orderInCanvas = finalOrder.Count;
                            finalOrder.Add(allDeviceList[i].instanceID);
                        }
                        else            // It's already have it last time.
                        {
                            // Index of the first matching ID in the saved list; if the ID appeared
                            // twice, the earlier slot is used.
                            epConsole.orderInCanvas = finalOrder.FindIndex(x => x.Equals(allDeviceList[i].instanceID));
                        }

                        // Add new isShow 
                        int loadedShow = DriverInstance.getInstance().LoadEndpointShow(allDeviceList[i].instanceID);
                        // LoadEndpointShow gives -1 for a device never saved, 0 for hidden, and
                        // any other value means shown.
                        if (loadedShow == -1)   // Check Not-initialized
                        {
                            // Only Playback device can hove license.
                            if (allDeviceList[i].licenseCategoryList.Count > 1)
                            {
                                // Unlike the first-run branch, a newly seen device is shown only
                                // according to its own license count; siblings with the same USB
                                // instance ID are not consulted.
                                epConsole.isShow = true;
                            }
                            else
                            {
                                epConsole.isShow = false;
                            }

                            // Save isShow
                            DriverInstance.getInstance().SaveEndpointShow(epConsole.devInfo.instanceID, epConsole.isShow);
                        }
                        else
                        {
                            if (loadedShow == 0)
                            {
                                epConsole.isShow = false;
                            }
                            else
                            {
                                epConsole.isShow = true;
                            }
                        }

                        epConsoleList.Add(epConsole);
                    }

                    // Saved on every rebuild because new devices may have been appended above.
                    DriverInstance.getInstance().SaveAllOrder(finalOrder);

                    /// Key: (int)orderInCanvas, Value: epConsole
                    epConsoleList = epConsoleList.OrderBy(child => child.orderInCanvas).ToList();
                }
            }
        }

        /// <summary>
        /// Rebuilds the canvas from epConsoleList on the UI thread. It clears the canvas, places
        /// each shown console left to right with a 10 px gap, and widens the canvas to the right
        /// edge of the last one. Dispatcher.Invoke blocks the caller until this has finished.
        /// </summary>
        public void RefreshCanvas()
        {
            Console.WriteLine($"RebuildCanvasFromConsoleList()");
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Restore Canvas.
                EndpointControlCanvas.Children.Clear();
                // Width is reset to 0 so that the canvas collapses when no console is shown.
                EndpointControlCanvas.Width = 0;

                lock (consoleListLock)
                {
                    int startX = 0;
                    // Sorted again because drag reordering changes orderInCanvas without
                    // re-sorting epConsoleList.
                    epConsoleList = epConsoleList.OrderBy(child => child.orderInCanvas).ToList();

                    for (int order = 0; order < epConsoleList.Count; order++)
                    {
                        // Hidden consoles are skipped without reserving space, so the shown ones
                        // close up with no empty slot.
                        if (epConsoleList[order].isShow)
                        {
                            // Two shown consoles of width 300 land at X 0 and 310, and the canvas
                            // ends up 620 wide.
                            Canvas.SetLeft(epConsoleList[order], startX);
                            Canvas.SetTop(epConsoleList[order], 0);

                            EndpointControlCanvas.Children.Add(epConsoleList[order]);

                            startX += (int)(epConsoleList[order].Width + 10); // set basic gap = 10px
                            EndpointControlCanvas.Width = startX;
                            Console.WriteLine($"EndpointControlCanvas.Width: {EndpointControlCanvas.Width}");
                        }
                    }
                }

                // AutoSize counts the shown consoles in epConsoleList to pick the window width; it
                // runs on the UI thread after the lock has been released.
                AutoSize();
            }));
        }

        /// <summary>
        /// Looks up the console by audEndptUID in epConsoleList, which must contain it. It stores
        /// the new visibility under the device's instanceID and redraws the canvas.
        /// </summary>
        public void ShowDevice(bool isShow, Guid audEndptUID)
        {
            EndpointConsole ec = epConsoleList.Find(x => x.devInfo.audEndptUID == audEndptUID);
            ec.isShow = isShow;

            // Save isShow
            DriverInstance.getInstance().SaveEndpointShow(ec.devInfo.instanceID, ec.isShow);

            // Refresh
            RefreshCanvas();
        }

        /// <summary>
        /// Snaps only the consoles currently on the canvas to fixed ControlGap slots in
        /// orderInCanvas order, so the third one gets X 640; unlike RefreshCanvas it ignores each
        /// console's Width. The Cast requires every canvas child to be an EndpointConsole.
        /// </summary>
        public void AlignConsole()
        {
            Console.WriteLine("AlignConsole()");

            // Order and fix the gap.
            var orderedInCanvasList = EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList();

            orderedInCanvasList = orderedInCanvasList.OrderBy(child => child.orderInCanvas).ToList();

            for (int i = 0; i < orderedInCanvasList.Count; i++)
            {
                Canvas.SetLeft(orderedInCanvasList[i], i * ControlGap);
            }

        }


        /// <summary>
        /// Snapshot of the canvas consoles sorted by X position, taken by OnEndpointConsoleMoved
        /// and used by OnEndpointConsoleOrderdChanged to find the dragged console's neighbours.
        /// </summary>
        List<EndpointConsole> tempConsoleList = new List<EndpointConsole>();
        /// <summary>
        /// Must run before OnEndpointConsoleOrderdChanged during a drag, because that method works
        /// only on this snapshot and on neighbour indices within it.
        /// </summary>
        public void OnEndpointConsoleMoved()
        {
            tempConsoleList.Clear();
            tempConsoleList = EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList();
            // Sorting by Canvas.GetLeft makes index order match the on-screen order at snapshot
            // time, even when orderInCanvas has gaps.
            tempConsoleList = tempConsoleList.OrderBy(child => Canvas.GetLeft(child)).ToList();
        }

        /// <summary>
        /// Called while a console is dragged by movedPixel. If its left edge has passed a
        /// neighbour's, the two swap orderInCanvas, the other consoles snap to ControlGap slots and
        /// the order is saved. At most one swap happens per call; a console not in the snapshot, or
        /// a snapshot holding one console, changes nothing.
        /// </summary>
        public void OnEndpointConsoleOrderdChanged(EndpointConsole epConsole, double movedPixel)
        {
            // Change order in canvas
            if (tempConsoleList.Contains(epConsole) && tempConsoleList.Count > 1)
            {
                var thisEpConsole = tempConsoleList.Find(x => x == epConsole);
                // Position of the dragged console in the X-sorted snapshot, where 0 is the
                // leftmost.
                int idx = tempConsoleList.FindIndex(x => x == epConsole);
                bool isChanged = false;

                // The leftmost console can only pass its right neighbour, and only while it moves
                // right (movedPixel > 0).
                if (idx == 0) // Leftest Console
                {
                    Console.WriteLine($"The Leftest Console.");
                    // Move Right
                    if (movedPixel > 0)
                    {
                        // A console dragged from X 0 to 330, past a neighbour at 320, swaps
                        // orderInCanvas values with that neighbour.
                        if (Canvas.GetLeft(thisEpConsole) > Canvas.GetLeft(tempConsoleList[idx + 1]))
                        {
                            int tmp = thisEpConsole.orderInCanvas;
                            thisEpConsole.orderInCanvas = tempConsoleList[idx + 1].orderInCanvas;
                            tempConsoleList[idx + 1].orderInCanvas = tmp;

                            isChanged = true;
                        }
                    }
                    // Move Left
                    else
                    {
                        // Nothing to do.
                    }
                }
                else if (idx == tempConsoleList.Count - 1) // Rightest Console
                {
                    // The rightmost console can only pass its left neighbour, and only while it
                    // moves left.
                    Console.WriteLine($"The Rightest Console.");
                    // Move Left
                    if (movedPixel < 0)
                    {
                        if (Canvas.GetLeft(tempConsoleList[idx - 1]) > Canvas.GetLeft(thisEpConsole))
                        {
                            int tmp = thisEpConsole.orderInCanvas;
                            thisEpConsole.orderInCanvas = tempConsoleList[idx - 1].orderInCanvas;
                            tempConsoleList[idx - 1].orderInCanvas = tmp;

                            isChanged = true;
                        }
                    }
                    // Move Right
                    else
                    {
                        // Nothing to do.
                    }
                }
                else // Between Leftest and Rightest.
                {
                    // A middle console checks its right neighbour first and, only if it has not
                    // passed that one, its left neighbour; movedPixel is not consulted here.
                    Console.WriteLine($"The middle Console.");

                    // Move Right
                    if (Canvas.GetLeft(thisEpConsole) > Canvas.GetLeft(tempConsoleList[idx + 1]))
                    {
                        int tmp = thisEpConsole.orderInCanvas;
                        thisEpConsole.orderInCanvas = tempConsoleList[idx + 1].orderInCanvas;
                        tempConsoleList[idx + 1].orderInCanvas = tmp;

                        isChanged = true;
                    }
                    // Move Left
                    else if (Canvas.GetLeft(tempConsoleList[idx - 1]) > Canvas.GetLeft(thisEpConsole))
                    {
                        int tmp = thisEpConsole.orderInCanvas;
                        thisEpConsole.orderInCanvas = tempConsoleList[idx - 1].orderInCanvas;
                        tempConsoleList[idx - 1].orderInCanvas = tmp;

                        isChanged = true;
                    }
                }


                // Re-sorts the snapshot by the swapped orderInCanvas values and puts every console
                // except the dragged one at loop * ControlGap.
                if (isChanged)
                {

                    // Order and fix the gap.
                    tempConsoleList = tempConsoleList.OrderBy(child => child.orderInCanvas).ToList();
                    for (int loop = 0; loop < tempConsoleList.Count; loop++)
                    {
                        // The dragged console is skipped so it stays where the pointer has put it.
                        if (tempConsoleList[loop] != epConsole)
                        {
                            Canvas.SetLeft(tempConsoleList[loop], loop * ControlGap);
                        }
                    }

                    // Save Order to config.
                    var orderList = DriverInstance.getInstance().LoadAllOrder();
                    // Writes each console's instanceID into the saved list at its orderInCanvas
                    // index, hidden consoles included. Indexes past the end of the saved list are
                    // skipped, so the list never grows here, and slots of absent devices are left
                    // untouched.
                    foreach (EndpointConsole ec in epConsoleList)
                    {
                        if (ec.orderInCanvas < orderList.Count)
                            orderList[ec.orderInCanvas] = ec.devInfo.instanceID;
                    }

                    DriverInstance.getInstance().SaveAllOrder(orderList);
                }
            }
        }

        /// <summary>
        /// Returns the console for an endpoint GUID from epConsoleList, hidden or shown, or null
        /// when none matches.
        /// </summary>
        public EndpointConsole GetEndpointConsole(Guid audEndptUID)
        {
            var result = epConsoleList.Find(x => x.devInfo.audEndptUID == audEndptUID);

            return result;
        }
    }
}
