/*
 * Connects the bootloader view to BootLoader. It keeps one SerialPort whose baud rate follows the
 * selected tool, parses the chosen hex file into a flash image, and on start erases and then
 * writes the device firmware. Choosing a hex file parses it and enables the start control.
 * Starting needs a COM port and a parsed image; it then parses the file again and disables the
 * controls for the run, re-enabling them after a run that succeeds. On any failure the view's
 * status box shows an error, the port is closed and the start control is enabled again.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using System.IO;


namespace LanraRex.BootLoader
{
    public class BootloaderPresenter
    {
        private IBootloaderView bootloaderView;
        private SerialPort serial;
        private PIC_FlashMemory[] programtobeLoaded = null;
        private BootLoader bootloader = new BootLoader();
        private String hexFileDirectory ="";

        /// <summary>
        /// The port starts at 460800 baud, the same rate a receiver selection sets. The start
        /// control stays disabled until a hex file has been parsed.
        /// </summary>
        public BootloaderPresenter(IBootloaderView iview)
        {
            serial = new SerialPort();
            serial.BaudRate = 460800;
            serial.StopBits = StopBits.Two;
            
            bootloaderView = iview;
            bootloaderView.NewHexFileSelectedEvent += new EventHandler(BootloaderView_NewHexFileSelectedEvent);
            bootloaderView.StartBootloaderEvent += new EventHandler(BootloaderView_StartBootloaderEvent);
            bootloaderView.isStartBootloaderControlEnabled(false);
            bootloaderView.ReceiverToolSelected += new EventHandler(BootloaderView_ReceiverToolSelected);
            bootloaderView.TransmitterToolSelected += new EventHandler(BootloaderView_TransmitterToolSelected);
        }

        void BootloaderView_TransmitterToolSelected(object sender, EventArgs e)
        {
            Console.WriteLine("BootloaderView_TransmitterToolSelected Selected");
            serial.BaudRate = 115200;
        }

        void BootloaderView_ReceiverToolSelected(object sender, EventArgs e)
        {
            Console.WriteLine("BootloaderView_Recevier ToolSelected Selected");
            serial.BaudRate = 460800;
        }

        /// <summary>
        /// This is async void because it is an event handler that nothing awaits. Every exception
        /// therefore has to be caught here, or it would escape to the UI thread.
        /// </summary>
        private async void BootloaderView_StartBootloaderEvent(object sender, EventArgs e)
        {
            try
            {
                // This call also assigns the selected port name to serial, so it must run before
                // any bootloader call.
                bool isReady = isBootloaderOperationReady();  // programdirectory and com port preselected
                
                if (isReady)
                {

                    // Parse the program in a hex file
                    this.ParseHexFile(this.hexFileDirectory);

                    // Disable All controls to ensure bootloader Operation is performed without interruption.
                    bootloaderView.isControlsEnabled(false);


                    // Progress<T> captures the UI synchronization context when it is created here.
                    // Reports sent from the thread-pool bootloader code therefore run on the UI
                    // thread and can update the view.
                    IProgress<string> statusUpdateHandler        = new Progress<string>(p=>{bootloaderView.Status_Textbox_Append(p);});
                    IProgress<double> progressBarHandler        = new Progress<double>(p => { bootloaderView.UpdateProgressBar(p); });

                    
                    // Erase Program Space First
                    await bootloader.EraseProgram(serial, statusUpdateHandler, progressBarHandler); // Erase Program

                    bootloaderView.Status_Textbox_Append("\r\n");
                    bootloaderView.Status_TextBox_AppendWithTimeStamp("Erasing old firmware complete. \r\n Start Loading new Firmware...");


                    // Status lines from the write phase get a timestamp; the erase phase appends
                    // its lines as they are.
                    IProgress<string> statusUpdate_withTimeStamp_Handler = new Progress<string>(p => { bootloaderView.Status_TextBox_AppendWithTimeStamp(p); });
                    IProgress<double> progressBar_firmwareLoading_Handler = new Progress<double>(p=> { bootloaderView.UpdateProgressBar(p); });


                    // Writing starts only after the erase has finished, because each step is
                    // awaited in turn. An exception from either step skips the steps after it and
                    // goes to the catch block.
                    await bootloader.WriteProgram(serial, programtobeLoaded, statusUpdate_withTimeStamp_Handler, progressBar_firmwareLoading_Handler); // Bootloading.
                    bootloaderView.Status_TextBox_AppendWithTimeStamp("Firmware bootloading complete. \r\n");
                    
                    // Enable controls once done
                    bootloaderView.isControlsEnabled(true);
                    bootloaderView.UpdateProgressBar(0);
                }
            }
            catch (Exception ex)
            {
                bootloaderView.Status_TextBox_AppendWithTimeStamp("Bootloader error. Please retry."+ ex.Message.ToString());
                serial.Close();
                bootloaderView.isStartBootloaderControlEnabled(true);
            }
        }

        /// <summary>
        /// Called when new hex file is selected., Make sure the hex file is processed and program is ready.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BootloaderView_NewHexFileSelectedEvent(object sender, EventArgs e)
        {
            try
            {
                hexFileDirectory = bootloaderView.getChosen_HexFileDirectory();
                this.ParseHexFile(this.hexFileDirectory);
            }
            catch (Exception)
            {
                bootloaderView.ShowMessageBox("Error Parsing Program File. Please Try Again");
                bootloaderView.Status_TextBox_AppendWithTimeStamp("Error parsing program file. Please retry.");
                serial.Close();
                bootloaderView.isStartBootloaderControlEnabled(true);
            }
        }

        /// <summary>
        /// Reads the whole file as text, parses it with Intel32HexParcer and stores the result in
        /// programtobeLoaded, which isBootloaderOperationReady checks. If reading or parsing
        /// throws, programtobeLoaded keeps its previous value and the start control is not enabled
        /// here.
        /// </summary>
        private void ParseHexFile(String hexFileDirectory)
        {
            String rawHexFile = File.ReadAllText(hexFileDirectory); // Fetch file data.
            Intel32HexParcer hexParcer = new Intel32HexParcer(); //Helper class to parse hex file


            bootloaderView.Status_TextBox_AppendWithTimeStamp("Preparing Program File from " + hexFileDirectory + "\r\n Please Wait.\r\n");
            programtobeLoaded = hexParcer.ParseRawHexFile(rawHexFile); //Pre-parse hex instructions.
            bootloaderView.Status_TextBox_AppendWithTimeStamp("Program Loaded. Bootloader operation can begin\r\n");


                    
            bootloaderView.isStartBootloaderControlEnabled(true); // Activate bootloading.

        }

        /// <summary>
        /// Make sure that the comport and the program hex is ready... otherwise a message is shows,.
        /// </summary>
        /// <returns></returns>
        private bool isBootloaderOperationReady()
        {
            // Checks the port first and then the image. Each missing item shows its own message
            // and returns false.
            string portName = bootloaderView.getChosen_COM_Port();
            if (string.IsNullOrEmpty(portName))
            {
                bootloaderView.ShowMessageBox("Please Select Comport");
                return false;
            }
            else
            {
                serial.PortName = portName;
                if (programtobeLoaded == null)
                {
                    bootloaderView.ShowMessageBox("Please Choose a Hex file to load");
                    return false;
                }
                else
                    return true;
            }
        }
    }
}
