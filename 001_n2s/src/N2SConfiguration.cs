/*
 * Holds the settings the service uses for projectors, serial lines, network endpoints, the AVR
 * link and networked power units, and fills them in two stages. Both constructors first call
 * setDefaults, which gives the scalar settings and most command lists a built-in value. They then
 * create the separate command-set object. The file-taking constructor then reads the file line by
 * line and offers every line to a long chain of lineBufferTo* helpers. A helper replaces a setting
 * only when the line starts with its keyword; otherwise it hands back the current value unchanged.
 * Any exception while reading ends the loop, so values parsed before the failing line stay and the
 * rest keep their defaults.
 */
using n2s.LogBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;

namespace n2s
{
    //
    //================================================================================================
    /// <summary>
    /// Sets the default projector commands for viewsonic projectors and overwrites them with the values found in the
    /// selected configuration file. If an error occurs while reading, the values read up to that point are kept.
    /// </summary>
    public class N2SConfiguration
    {
        /// <summary>
        /// Sink for every progress and error message. Both constructors must set it first, because
        /// setDefaults and every parse helper write to it. Calling Info on a null logger would
        /// throw a NullReferenceException at the first log call.
        /// </summary>
        private Logger      logger; 
        /// <summary>
        /// Built from the same logger only after the defaults are in place, and exposed read-only
        /// through ViewsonicCMDs. Nothing in the file-loading loop reads into it, so file lines
        /// never change its contents.
        /// </summary>
        private N2SViewsonicCMDs _viewsonicCMDs;

        //
        //============================================================================================

        public string       CmdsViewModeQuery { get { return (@"lampm=? appmod=? white=? gamma=? ct=? BC=? 3d=?"); } }
        //
        //============================================================================================
        public int          DummyMode   { get; set; }       // Bypass all communication if set
        //
        //============================================================================================
        public int          Threshold   { get; set; }       // A threshold when to try to use depth mapping
        //
        //============================================================================================
        public int          MaxLogSize { get { return (1000); } }
        //
        //============================================================================================
        public int      CommunicationMethod { get; set; }
        //
        //============================================================================================
        public int      NewCyrotixCommandSet { get; set; }
        //
        //============================================================================================
        public string   LocalIP { get; set; }               // IP (as string) to locally bind to
        //
        //============================================================================================
        public int      LocalPort { get; set; }             // TCP port to listen
        //
        //============================================================================================
        public int      LocalArduinoPort { get; set; }      // TCP port to listen for Arduino light sensor	
        //
        //============================================================================================
        public int      LocalStatePort { get; set; }        // TCP port to answer current beamer state
	    //
	    //============================================================================================
        public int      SnakeServerPort { get; set; }       // TCP port for getting Snake updates
		//
		//============================================================================================
        public string   Pin { get; set; }						// NetworkPIN
        //
        //============================================================================================
        public List<string>   BeamerSerialPorts { get; set; }		// Beamer serial ports which are connected
		//
		//============================================================================================
        public List<string>   DynamicBeamerSerialPorts { get; set; }// Beamer dynamic serial ports (DMX)
        //
        //============================================================================================
        public List<string>   BeamerIPs { get; set; }				// Beamer IPs which are connected
        //
        //============================================================================================
        public int      BeamerTCPPort { get; set; }					// Beamer standard TCP port
        //
        //============================================================================================
        public List<string>   BrennenstuhlIPs { get; set; }// list of Brennenstuhl power distribution units
        //
        //============================================================================================
        public string   BrennenstuhlUsername { get; set; } // the username to log into the Brennenstuhl unit(s), usually admin / admin
        //
        //============================================================================================
        public string   BrennenstuhlPassword { get; set; } // the password to log into the Brennenstuhl unit(s)
        //
        //============================================================================================
        public int      BrennenstuhlSwitchDelay { get; set; } // pause between the commands fired at the Brennenstuhl unit(s)
        //
        //============================================================================================
        public int      BootDelay { get; set; }		// Time in ms to wait until the beamer has booted
        //
        //============================================================================================
        public int      AVRCommunicationMethod { get; set; }		// How to communicate with the AVR
        //
        //============================================================================================
        public List<string>   DynamicAVRPorts { get; set; }     // dynamic serial ports for AVR
        //
        //============================================================================================
        public List<string>   AVRPorts { get; set; }     // Serial AVR ports which are connected
        //
        //============================================================================================
        public int      AVRPortSpeed { get; set; }  // The baud rate (9600) for AVR
        //
        //============================================================================================
        public int      AVRTimeOut { get; set; }	// AVR Timeout in ms
        //
        //============================================================================================
        public int      SerialSpeed { get; set; }   // The baud rate (4800, 9600, 14400, ...)
        //
        //============================================================================================
        public int      SerialTimeout { get; set; }	// Serial Timeout in ms
        //
        //============================================================================================
        public int      SerialDataBits { get; set; }
        //
        //============================================================================================
        public Parity   SerialParity { get; set; }
        //
        //============================================================================================
        public StopBits SerialStopBits { get; set; }
        //
        //============================================================================================
        public int      StreamTimeout { get; set; }	  // How long to wait for an answer on the network stream	
        //
        //============================================================================================
        public int      PowerONDelay { get; set; }	      // How long to wait after powering on
        //
        //============================================================================================
        public int      CommandDelay { get; set; }	      // How long to wait after each projector command
        //
        //============================================================================================
        public int      ReadTimeout { get; set; }
        //
        //============================================================================================
        public int      KeepAlive { get; set; }	      // KeepAlive short for tcp socket
        //
        //============================================================================================
        public int      Repeats   { get; set; }           // How often to repeat a command if the answer is not what we have expected
        //
        //============================================================================================
        public List<string>   InitCommands { get; set; }    // Initial command string for some beamers
        //
        //============================================================================================
        public List<string>   CmdsUSELESS { get; set; }     // Keep-alive ping
        //
        //============================================================================================
        public List<string>   CmdsPOWERON { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsPOWEROFF { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsGETPOWERSTATE { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsHDMI { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsBLANK { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUNBLANK { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsGETBLANKSTATE { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsIMAGEREAL { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsSTATUSREAD { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsLAMPMODENORMAL { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsLAMPMODEECO { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsGETLAMPMODE { get; set; }
        //
        //============================================================================================
        public List<string>   Cmds3DON { get; set; }
        //
        //============================================================================================
        public List<string>   Cmds3DNVIDIA { get; set; }
        //
        //============================================================================================
        public List<string>   Cmds3DOFF { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsGETSTEREOMODE { get; set; }
        //
        //============================================================================================
        public List<string>   Cmds3DSWAPEYES_ON { get; set; }
        //
        //============================================================================================
        public List<string>   Cmds3DSWAPEYES_OFF { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsGET3DSWAPEYES { get; set; }
        //
        //============================================================================================
        public List<string>   Cmds3DRESYNC { get; set; }
        //
        //============================================================================================
        public List<string>   PowerONCommands { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsMONOREAL { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsMONODYNAMIC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsMONODEFAULT { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsMONOPHOTO { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsMONOPRESENTATION { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsSTEREOREAL { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsSTEREODYNAMIC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsDEFAULTMODE { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsGETIMAGEMODE { get; set; }
        //
        //============================================================================================
        public string   ErrorCode { get; set; }		// Error code string when instance not open
        //
        //============================================================================================
        public string   RET_STRING_REAL { get; set; }
        //
        //============================================================================================
        public string   RET_STRING_DYNAMIC { get; set; }
        //
        //============================================================================================
        public string   RET_STRING_3DNVIDIA { get; set; }
        //
        //============================================================================================
        public string   RET_STRING_3DOFF { get; set; }
        //
        //============================================================================================
        public List<string>   Cmds3DFS { get; set; }
        //
        //============================================================================================
        public List<string>   Cmds3DSBS { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsVMVIVID { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsVMGAME { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsVMMOVIE { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsVMBRIGHTEST { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsVMUSER { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsVMSTATE { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMBRIINC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMBRIDEC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMBRIGET { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMCONTINC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMCONTDEC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMCONTGET { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMSHARPINC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMSHARPDEC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMSHARPGET { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsPCOLRSET { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsREDPLUS { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsREDMINUS { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsGREENPLUS { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsGREENMINUS { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsBLUEPLUS { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsBLUEMINUS { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMSATINC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMSATDEC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMSATGET { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMGAININC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMGAINDEC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMGAINGET { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMHUEINC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMHUEDEC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMHUEGET { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsCOLRRESET { get; set; }
        //
        //============================================================================================
        public List<string>   GammaValues { get; set; }
        //
        //============================================================================================
        public List<string>   ColorTempValues { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMGAMMAGET { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMCTGET { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsUMBCGET { get; set; }
        //
        //============================================================================================
        public N2SViewsonicCMDs ViewsonicCMDs { get { return (_viewsonicCMDs); } }
        //
        //============================================================================================
        public List<string>   CmdsVMDEFAULT { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsVMPHOTO { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsVMPRESENTATION { get; set; }
        //
        //============================================================================================
        public List<string>   LampValues { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsFOCUSINC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsFOCUSDEC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsKEYSTONEVINC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsKEYSTONEVDEC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsKEYSTONEHINC { get; set; }
        //
        //============================================================================================
        public List<string>   CmdsKEYSTONEHDEC { get; set; }
        //
        //============================================================================================

        //
        //============================================================================================
        private void setDefaults() {
            // N2S settings
            //
            DummyMode           = 0;
            // These scalar defaults are what a setting falls back to when its keyword is absent
            // from the file, or when reading stops on an earlier line because a value could not be
            // parsed.
            CommunicationMethod = 0;
            NewCyrotixCommandSet = 0;
            // Kept as plain text. Neither this default nor lineBufferToString checks that a file
            // value is a well-formed address; the first token after the keyword is taken as given.
            LocalIP             = "0.0.0.0";
            LocalPort           = 30000;
            // Unlike LocalPort and LocalStatePort, this port and SnakeServerPort get no fixed
            // number and stay 0 unless the file sets them. Their file keys differ from the
            // property names: LocalAVRPort and LocalSnakePort.
            LocalArduinoPort    = 0;
            LocalStatePort      = 30002;
            SnakeServerPort     = 0;
            // Every list setting starts as a new, empty, non-null list, so code that enumerates it
            // works without a file. A matching file line swaps in a fresh list object instead of
            // appending to this one.
            BeamerSerialPorts   = new List<String>();
            BeamerIPs           = new List<String>();
            BrennenstuhlIPs = new List<String>();
            BrennenstuhlUsername = "admin";
            BrennenstuhlPassword = "admin";
            BrennenstuhlSwitchDelay = 500;
            // BootDelay and PowerONDelay are independent settings. The file key PowerONDelay sets
            // PowerONDelay, even though its log label says Boot Delay. Only a line starting with
            // BootDelay changes this value.
            BootDelay = 15000;
            // AVR settings
            //
            AVRCommunicationMethod = 1;
            // AVRCommunicationMethod starts at 1 on the line above. The final step of the file
            // constructor, which points DynamicAVRPorts at AVRPorts, therefore only takes effect
            // when the file sets the method to 2.
            AVRPortSpeed = 9600;
            AVRTimeOut = 6000;
            AVRPorts = new List<String>();
            // No file keyword fills DynamicBeamerSerialPorts. DynamicAVRPorts only gets content
            // through the aliasing step at the end of the file constructor, so outside that case
            // both stay the empty lists created here.
            DynamicAVRPorts = new List<String>();
            DynamicBeamerSerialPorts = new List<String>();

            // Projector command settings
            //
            PowerONCommands = new List<String>();
            // The serial defaults are 19200 baud, 8 data bits, no parity and one stop bit. Each
            // can be overridden on its own line. Parity and stop bits are given as words such as
            // even or two, not as numbers, and go through their own enum helpers.
            SerialSpeed         = 19200;
            SerialDataBits      = 8;
            SerialStopBits      = StopBits.One;
            SerialParity        = Parity.None;
            // The timeouts and delays below are plain integers. No unit conversion or range check
            // happens in this class, so a file value such as 0 or a negative number is stored
            // exactly as parsed.
            SerialTimeout       = 6000;
            StreamTimeout       = 6000;
            PowerONDelay        = 30000;
            CommandDelay        = 250;
            ReadTimeout         = 5000;
            KeepAlive           = 0;
            // Repeats keeps 5 unless a line starting with Repeats supplies another integer.
            Repeats             = 5;
            //
            //============================================================================================


            //
            //============================================================================================
            // Create the default configuration for viewsonic
            //
            logger.Info("Setting the defaults for Viewsonic projectors.\n");
            // Advanced N2S settings
            //
            Pin                     = "";
            // Both values stay at these defaults unless NetworkPIN or BeamerTCPPort lines appear.
            // The PIN takes the single token that follows its keyword, so a PIN cannot contain a
            // space or comma.
            BeamerTCPPort           = 0;
            Threshold               = 90;

            // The loader has no keyword for this list, so the file never replaces it. It keeps
            // this single query unless other code assigns the public property.
            CmdsUSELESS = new List<String>() { @"PWR?" };     // Keep-alive ping
            //
            //==========================================

            // Power control settings
            //
            CmdsPOWERON = new List<String>() { @"PWR_ON" };
            // Each command setting is a list, so one action can be defined as several strings kept
            // in a fixed order. A file line replaces the whole list and never merges with these
            // defaults. For example, CMDsPowerON PWR_ON, BLANK_OFF yields exactly those two
            // entries.
            CmdsPOWEROFF = new List<String>() { @"PWR_OFF" };
            CmdsGETPOWERSTATE = new List<String>() { @"PWR?" };
            CmdsSTATUSREAD = new List<String>() { @"ERROR?" };
            CmdsHDMI = new List<String>() { @"SRC_HDMI1" };
            CmdsBLANK = new List<String>() { @"BLANK_ON" };
            CmdsUNBLANK = new List<String>() { @"BLANK_OFF" };
            CmdsGETBLANKSTATE = new List<String>() { @"BLANK?" };
            // Lamp command settings
            //
            CmdsLAMPMODENORMAL = new List<String>() { @"LAMP_100" };
            CmdsLAMPMODEECO = new List<String>() { @"LAMP_ECO" };
            CmdsGETLAMPMODE = new List<String>() { @"LAMP?" };
            // Beamer 3D-command settings
            //
            Cmds3DON = new List<String>() { @"3D_FS", @"3D_SWAP_OFF" };
            // Cmds3DON and Cmds3DNVIDIA start with identical two-string sequences. They can only
            // diverge through separate CMDs3DON and CMDs3DNvidia lines in the file.
            Cmds3DNVIDIA = new List<String>() { @"3D_FS", @"3D_SWAP_OFF" };
            Cmds3DOFF = new List<String>() { @"3D_OFF" };
            CmdsGETSTEREOMODE = new List<String>() { @"3D?" };
            Cmds3DSWAPEYES_ON = new List<String>() { @"3D_SWAP_ON" };
            Cmds3DSWAPEYES_OFF = new List<String>() { @"3D_SWAP_OFF" };
            CmdsGET3DSWAPEYES = new List<String>() { @"3D_SWAP?" };
            Cmds3DRESYNC = new List<String>() { @"3D_RESYNC" };
            // No file keyword sets CmdsIMAGEREAL, so it keeps this single entry when loading from
            // a file.
            CmdsIMAGEREAL = new List<String>() { @"CMODE_PHOTO" };


            // Beamer functions
            //
            CmdsMONOREAL = new List<String>() { @"3D_OFF", @"CMODE_PHOTO", @"BLANK_OFF" };
            CmdsMONODYNAMIC = new List<String>() { @"BLANK_ON", @"3D_OFF", @"CMODE_STD", @"BLANK_OFF" };
            CmdsMONODEFAULT = new List<String>() { @"3D_OFF", @"CMODE_STD" };
            CmdsMONOPHOTO = new List<String>() { @"3D_OFF", @"CMODE_PHOTO" };
            CmdsMONOPRESENTATION = new List<String>() { @"3D_OFF", @"CMODE_USR1" };
            CmdsSTEREOREAL = new List<String>() { @"BLANK_ON", @"3D_OFF", @"CMODE_PHOTO", @"3D_FS", @"BLANK_OFF" };
            CmdsSTEREODYNAMIC = new List<String>() { @"BLANK_ON", @"3D_OFF", @"CMODE_STD", @"3D_FS", @"BLANK_OFF" };
            //
            CmdsDEFAULTMODE = new List<String>() { @"LAMP_100", @"3D_OFF", @"CMODE_USR1", @"CTEMP_6500", @"BCOLR_OFF", @"BLANK_OFF" };
            // Group settings
            //
            CmdsGETIMAGEMODE = new List<String>() { @"CMODE?" };
            Cmds3DFS = new List<String>() { @"3D_FS" };
            Cmds3DSBS = new List<String>() { @"3D_SBS" };
            //
            // VM function
            //
            CmdsVMDEFAULT = new List<String>() { @"CMODE_STD" };
            CmdsVMPHOTO = new List<String>() { @"CMODE_PHOTO" };
            CmdsVMMOVIE = new List<String>() { @"CMODE_MOV" };
            CmdsVMBRIGHTEST = new List<String>() { @"CMODE_BRGT" };
            CmdsVMPRESENTATION = new List<String>() { @"CMODE_PRST" };
            CmdsVMUSER = new List<String>() { @"CMODE_USR1" };
            CmdsVMSTATE = new List<String>() { @"CMODE?" };
            //
            // UM function
            //
            CmdsUMBRIINC = new List<String>() { @"BRGT_+", @"BRGT?" };
            CmdsUMBRIGET = new List<String>() { @"BRGT?" };
            CmdsUMBRIDEC = new List<String>() { @"BRGT_-", @"BRGT?" };
            CmdsUMCONTINC = new List<String>() { @"CONT_+", @"CONT?" };
            CmdsUMCONTGET = new List<String>() { @"CONT?" };
            CmdsUMCONTDEC = new List<String>() { @"CONT_-", @"CONT?" };
            CmdsUMSHARPINC = new List<String>() { @"SHARP_+", @"SHARP?" };
            CmdsUMSHARPGET = new List<String>() { @"SHARP?" };
            CmdsUMSHARPDEC = new List<String>() { @"SHARP_-", @"SHARP?" };
            CmdsPCOLRSET = new List<String>() { @"PCOL_RST" };
            CmdsREDPLUS = new List<String>() { @"RED_+" };
            CmdsREDMINUS = new List<String>() { @"RED_-" };
            CmdsGREENPLUS = new List<String>() { @"GREEN_+" };
            CmdsGREENMINUS = new List<String>() { @"GREEN_-" };
            CmdsBLUEPLUS = new List<String>() { @"BLUE_+" };
            CmdsBLUEMINUS = new List<String>() { @"BLUE_-" };
            CmdsUMSATINC = new List<String>() { @"SAT_+", @"SAT?" };
            CmdsUMSATGET = new List<String>() { @"SAT?" };
            CmdsUMSATDEC = new List<String>() { @"SAT_-", @"SAT?" };
            // The loader has no keywords for the gain and hue lists, the single-colour step lists,
            // the colour reset, or the gamma, temperature and BCOLR queries. All of these keep the
            // values set here.
            CmdsUMGAININC = new List<String>() { @"GAIN_+", @"GAIN?" };
            CmdsUMGAINGET = new List<String>() { @"GAIN?" };
            CmdsUMGAINDEC = new List<String>() { @"GAIN_-", @"GAIN?" };
            CmdsUMHUEINC = new List<String>() { @"HUE_+", @"HUE?" };
            CmdsUMHUEGET = new List<String>() { @"HUE?" };
            CmdsUMHUEDEC = new List<String>() { @"HUE_-", @"HUE?" };
            CmdsUMGAMMAGET = new List<String>() { @"GAMMA?" };
            CmdsUMBCGET = new List<String>() { @"BCOLR?" };
            CmdsUMCTGET = new List<String>() { @"CTEMP?" };
            // The focus and keystone lists can be replaced from the file. The horizontal keystone
            // pair is read from CMDsKEYSTONEDec and CMDsKEYSTONEInc, which have no H in the key,
            // and the vertical pair from the keys with V.
            CmdsFOCUSDEC = new List<String>() { @"FOCUS_-" };
            CmdsFOCUSINC = new List<String>() { @"FOCUS_+" };
            CmdsKEYSTONEHDEC = new List<String>() { @"KEYSTONE_H-" };
            CmdsKEYSTONEHINC = new List<String>() { @"KEYSTONE_H+" };
            CmdsKEYSTONEVDEC = new List<String>() { @"KEYSTONE_V-" };
            CmdsKEYSTONEVINC = new List<String>() { @"KEYSTONE_V+" };
            // ErrorCode and the RET_STRING values have no file keyword, so these literals are the
            // only values this class gives them.
            ErrorCode = "Error";
            RET_STRING_REAL = "user1";
            RET_STRING_DYNAMIC = "pc";
            RET_STRING_3DNVIDIA = "OUT";
            RET_STRING_3DOFF = "DLP";
            // The default holds a single entry, not an empty list. An InitializationCommands line
            // replaces the whole list with the tokens found on that line.
            InitCommands = new List<String>() { @"" };
            //
            //==========================================
            GammaValues = new List<String>() { @"18", @"20", @"2.2", @"235", @"2.5", @"SRGB", @"CUB" };
            // These value tables are not loadable from the file. Entries are kept as text in the
            // order listed.
            ColorTempValues = new List<String>() { @"5600", @"6500", @"9000" };
            LampValues = new List<String>() { @"LAMP_NRM", @"LAMP_ECO", @"LAMP_DYN", @"LAMP_20", @"LAMP_40", @"LAMP_60", @"LAMP_80", @"LAMP_100" };
            //
            //==========================================
        }

        //
        //============================================================================================
        private String[] splitBuffer(String buffer) {
            // A null line passes straight through as null; numComponents then reports zero
            // components for it.
            if (buffer == null)
                return (null);
            // Only space and comma separate tokens. Tabs, '=' and ':' stay inside a token, so a
            // line written as LocalPort=30000 yields a single token.
            char[] cDel = { ' ', ',' };
            String[] cmdStrings = buffer.Split(cDel);
            return (cmdStrings);
        }

        //
        //============================================================================================
        private int numComponents(String[] cmdStrings) {
            // This null guard lets the list and array loops run zero times instead of throwing. In
            // the shown callers, a null line has already returned the old value before splitting.
            if (cmdStrings == null)
                return (0);
            return (cmdStrings.Length);
        }


        //
        //============================================================================================
        private String lineBufferToString(String buffer, String keyWord, String debugText, String oldValue) {
            // The match is a case-sensitive prefix test at the start of the line. A leading space,
            // a comment marker or a different case makes the line fall through with the old value.
            // A longer key that begins with this keyword would also match.
            if (buffer == null || !buffer.StartsWith(keyWord))
                return (oldValue);

            // Create an array of string chunks.
            String[] cmdStrings = splitBuffer(buffer);

            String value = cmdStrings[1];
            logger.Info(String.Format("  + {0}: {1}\n", debugText, value));

            return (value);
        }


        //
        //============================================================================================
        private List<String> lineBufferToStringList(String buffer, String keyWord, String debugText, List<String> oldValue) {
            // On a non-matching line the caller's own list object is returned, so the property
            // keeps pointing at the same list it held before.
            if (buffer == null || !buffer.StartsWith(keyWord))
                return (oldValue);

            // Create an array of string chunks.
            String[] cmdStrings = splitBuffer(buffer);

            // determine the number of commands
            int cmdCount = 0;

            // The first pass counts the non-empty tokens after the keyword, so the log can print
            // the count and decide where commas go. For PowerONCommands PWR_ON, BLANK_OFF, the
            // tokens after index 0 are PWR_ON, an empty entry and BLANK_OFF, so cmdCount is 2.
            for (int i = 1; i < numComponents(cmdStrings); i++)
                if (cmdStrings[i].Length > 0)
                    cmdCount++;

            // The count is logged before the values. The value line is then built piece by piece
            // by the loop, with separators chosen from cmdCount.
            logger.Info(String.Format("  + Number of {0}: {1}\n", debugText, cmdCount));
            logger.Info(String.Format("  + {0}: ", debugText));
            // A new list is built for every matching line. A second line with the same keyword
            // therefore replaces the first one's result, and the last matching line in the file
            // wins. A line with only the keyword yields an empty list, which replaces the defaults
            // without throwing.
            List<String> valuesList = new List<String>();
            // i walks every token after the keyword, while j counts only those actually added.
            // This way the comma and newline choice depends on kept items, not on skipped empty
            // tokens.
            for (int i = 1, j = 0; i < numComponents(cmdStrings); i++) {
                if (cmdStrings[i].Length > 0) {
                    // Trim removes whitespace that was not a separator, such as a tab. For
                    // example, A,\tB gives the tokens A and \tB, and trimming turns the second
                    // into B. A token made only of tabs passes the length test and is added as an
                    // empty entry after trimming.
                    String value = cmdStrings[i].Trim();
                    value.Replace('_', ' ');
                    valuesList.Add(value);
                    logger.Info(value);
                    // For all but the last kept item a comma follows in the log, and after the
                    // last a newline ends the entry. With cmdCount 2, the output is PWR_ON,
                    // BLANK_OFF followed by a newline.
                    if (j < cmdCount - 1)
                        logger.Info(", ");
                    else
                        logger.Info("\n");
                    j++;
                }
            }
            // Entries come back in file order with duplicates kept. Callers receive a list that no
            // other setting shares.
            return (valuesList);
        }


        //
        //============================================================================================
        private String[] lineBufferToStringArray(String buffer, String keyWord, String debugText, String[] oldValue) {
            // This works like the list helper, but returns a fixed-size array and turns
            // underscores into spaces. For example, CMODE_STD becomes CMODE STD.
            if (buffer == null || !buffer.StartsWith(keyWord))
                return (oldValue);

            // Create an array of string chunks.
            String[] cmdStrings = splitBuffer(buffer);

            // determine the number of commands
            int cmdCount = 0;

            for (int i = 1; i < numComponents(cmdStrings); i++)
                if (cmdStrings[i].Length > 0)
                    cmdCount++;

            logger.Info(String.Format("  + Number of {0}: {1}\n", debugText, cmdCount));
            logger.Info(String.Format("  + {0}: ", debugText));

            // The array is sized from the first pass. The second loop must apply the same Length >
            // 0 test, or it would write past the end or leave null slots.
            String[] valueArray = new String[cmdCount];
            int arrayIndex = 0;
            for (int i = 1; i < numComponents(cmdStrings); i++) {
                if (cmdStrings[i].Length > 0) {
                    valueArray[arrayIndex] = cmdStrings[i].Trim();
                    // The Replace result is stored back into the slot, so each returned entry has
                    // spaces where the file had underscores.
                    valueArray[arrayIndex] = valueArray[arrayIndex].Replace('_', ' ');
                    logger.Info(valueArray[arrayIndex]);
                    if (arrayIndex < cmdCount - 1)
                        logger.Info(", ");
                    else
                        logger.Info("\n");
                    arrayIndex++;
                }
            }
            return (valueArray);
        }


        //
        //============================================================================================
        private int lineBufferToInt32(String buffer, String keyWord, String debugText, int oldValue) {
            // The prefix gate works as in the string helper. A non-matching line returns the
            // current integer untouched.
            if (buffer == null || !buffer.StartsWith(keyWord))
                return (oldValue);

            // Create an array of string chunks.
            String[] cmdStrings = splitBuffer(buffer);

            // Int32.Parse uses the current culture. It accepts an optional sign and surrounding
            // whitespace, so Repeats 3 gives 3 and Repeats 3,4 gives 3, because the comma splits.
            // A word, an empty token or a value outside the int range throws, and that stops the
            // whole file read.
            int value = Int32.Parse(cmdStrings[1]);
            // The value is logged only after a successful parse, so a failing line never appears
            // in the log as a loaded setting.
            logger.Info(String.Format("  + {0}: {1}\n", debugText, value));

            return (value);
        }

        //
        //============================================================================================
        private Parity lineBufferToParityEnum(String buffer, String keyWord, String debugText, Parity oldValue) {
            // The prefix gate works as in the other helpers. A non-matching line keeps the current
            // Parity.
            if (buffer == null || !buffer.StartsWith(keyWord))
                return (oldValue);

            // Create an array of string chunks.
            String[] cmdStrings = splitBuffer(buffer);
            // The raw token is logged before it is matched. Unrecognised words therefore still
            // appear in the log even though they change nothing.
            logger.Info(String.Format("  + {0}: {1}\n", debugText, cmdStrings[1]));

            // Starting from the old value means an unknown word, such as parity odd2, silently
            // leaves the previous setting in place instead of throwing.
            Parity parity = oldValue;
            // The comparison lowercases the token, so None, NONE and none all match. The five
            // checks are independent and exclusive, so at most one assignment runs.
            if (cmdStrings[1].ToLower() == "none")
                parity = Parity.None;
            if (cmdStrings[1].ToLower() == "even")
                parity = Parity.Even;
            if (cmdStrings[1].ToLower() == "mark")
                parity = Parity.Mark;
            if (cmdStrings[1].ToLower() == "odd")
                parity = Parity.Odd;
            if (cmdStrings[1].ToLower() == "space")
                parity = Parity.Space;

            // Returns either the matched enum value or the unchanged old one.
            return (parity);
        }

        //
        //============================================================================================
        private StopBits lineBufferToStopBitsEnum(String buffer, String keyWord, String debugText, StopBits oldValue) {
            // The prefix gate works as in the other helpers. A non-matching line keeps the current
            // StopBits.
            if (buffer == null || !buffer.StartsWith(keyWord))
                return (oldValue);

            // Create an array of string chunks.
            String[] cmdStrings = splitBuffer(buffer);
            // The raw token is logged before matching, as in the parity helper, so a rejected word
            // is still visible in the log.
            logger.Info(String.Format("  + {0}: {1}\n", debugText, cmdStrings[1]));
            // An unknown word keeps the previous stop-bit setting. The one-and-a-half value must
            // be written as the single word onepointfive, because a space or comma would split it
            // into separate tokens.
            StopBits stopBits = oldValue;
            if (cmdStrings[1].ToLower() == "one")
                stopBits = StopBits.One;
            if (cmdStrings[1].ToLower() == "none")
                stopBits = StopBits.None;
            if (cmdStrings[1].ToLower() == "onepointfive")
                stopBits = StopBits.OnePointFive;
            if (cmdStrings[1].ToLower() == "two")
                stopBits = StopBits.Two;

            // Returns the matched value, or the old one when no word matched.
            return (stopBits);
        }

        /// <summary>
        /// Creates the default configuration.
        /// </summary>
        /// <param name="extlogger"></param>
        public N2SConfiguration(Logger extlogger) {
            // The logger must be assigned before setDefaults, which logs a line while filling in
            // the command lists.
            logger = extlogger;
            setDefaults();
            // The command-set object is created after the defaults and shares the caller's logger.
            _viewsonicCMDs = new N2SViewsonicCMDs(extlogger);
        }

        /// <summary>
        /// Creates the default configuration and overwrites it with the values from the given file.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="extlogger"></param>
        public N2SConfiguration(string filename, Logger extlogger) {
            // Assigned first for the same reason as in the other constructor: setDefaults logs
            // through it.
            this.logger = extlogger;

            // Set the defaults...
            setDefaults();
            // The command-set object exists before the file check, so it is present even when the
            // file is missing or unreadable.
            _viewsonicCMDs = new N2SViewsonicCMDs(extlogger);
            // A missing file is logged as an error and leaves the pure defaults. The early return
            // skips the AVR aliasing step at the end, which with the default method of 1 would not
            // apply anyway.
            if (!File.Exists(filename)) {
                logger.Error(String.Format("Error loading configuration from file {0}. The file was not found. \n", filename));
                return;
            }
            // ... and overwrite the matching values in the file
            logger.Info(String.Format("Loading the additional configuration from file {0}...\n", filename));
            // Everything from opening the file to the last line is covered. Errors on open, such
            // as missing access, and any parse exception end up in the same catch.
            try {
                // The using block disposes the reader even when a helper throws mid-file, so the
                // file handle is released before the catch runs.
                using (StreamReader sr = new StreamReader(filename)) {
                    String buffer;
                    // ReadLine returns lines without their line-break characters and returns null
                    // at end of file, which ends the loop. An empty line matches no keyword and
                    // changes nothing.
                    while ((buffer = sr.ReadLine()) != null) {
                        // N2S Configuration
                        // 
                        DummyMode = lineBufferToInt32(buffer, "DummyMode", "DummyMode", DummyMode);
                        Threshold = lineBufferToInt32(buffer, "Threshold", "Threshold", Threshold);
                        CommunicationMethod = lineBufferToInt32(buffer, "CommunicationMethod", "Communication Method", CommunicationMethod);
                        NewCyrotixCommandSet = lineBufferToInt32(buffer, "NewCyrotixCommandSet", "NewCyrotixCommandSet", NewCyrotixCommandSet);
                        LocalIP = lineBufferToString(buffer, "LocalIP", "Local IP Address", LocalIP);
                        LocalPort = lineBufferToInt32(buffer, "LocalPort", "Local TCP Port", LocalPort);
                        // The file key here is LocalAVRPort, not the property's own name, so a
                        // file must use the key exactly as written in this call.
                        LocalArduinoPort = lineBufferToInt32(buffer, "LocalAVRPort", "Local TCP Port (AVR)", LocalArduinoPort);
                        LocalStatePort = lineBufferToInt32(buffer, "LocalStatePort", "Local TCP Port (State)", LocalStatePort);
                        // The key is LocalSnakePort, while the property set is SnakeServerPort.
                        SnakeServerPort = lineBufferToInt32(buffer, "LocalSnakePort", "Local TCP Port (Snake)", SnakeServerPort);
                        Pin = lineBufferToString(buffer, "NetworkPIN", "Beamer PIN", Pin);
                        // Port and address lists take every non-empty token after the key. For
                        // example, BeamerSerialPorts COM3, COM4 gives COM3 and COM4, and an empty
                        // line body gives an empty list.
                        BeamerSerialPorts = lineBufferToStringList(buffer, "BeamerSerialPorts", "Beamer Interfaces (RS232)", BeamerSerialPorts);
                        BeamerIPs = lineBufferToStringList(buffer, "BeamerIPs", "Beamer Interfaces (IP)", BeamerIPs);
                        BeamerTCPPort = lineBufferToInt32(buffer, "BeamerTCPPort", "Beamer TCP Port", BeamerTCPPort);
                        AVRCommunicationMethod = lineBufferToInt32(buffer, "AVRCommunicationMethod", "AVR Communication Method", AVRCommunicationMethod);
                        AVRPorts = lineBufferToStringList(buffer, "AVRPorts", "Beamer Interfaces (AVR)", AVRPorts);
                        // The key is AVRSpeed, not the property name AVRPortSpeed.
                        AVRPortSpeed = lineBufferToInt32(buffer, "AVRSpeed", "Boudrate (AVR)", AVRPortSpeed);
                        AVRTimeOut = lineBufferToInt32(buffer, "AVRTimeOut", "Timeout (AVR)", AVRTimeOut);
                        SerialSpeed = lineBufferToInt32(buffer, "SerialSpeed", "Boudrate (Serial)", SerialSpeed);
                        SerialTimeout = lineBufferToInt32(buffer, "SerialTimeout", "Timeout (Serial)", SerialTimeout);
                        SerialDataBits = lineBufferToInt32(buffer, "SerialDataBits", "Data Bits (Serial)", SerialDataBits);
                        // Parity and stop bits are read as words. An unknown word keeps the
                        // earlier value instead of failing.
                        SerialParity = lineBufferToParityEnum(buffer, "SerialParity", "Parity (Serial)", SerialParity);
                        SerialStopBits = lineBufferToStopBitsEnum(buffer, "SerialStopBits", "StopBits (Serial)", SerialStopBits);
                        // The key is NetworkStreamTimeout, while the property set is
                        // StreamTimeout.
                        StreamTimeout = lineBufferToInt32(buffer, "NetworkStreamTimeout", "Network Stream Timeout", StreamTimeout);
                        // This key sets PowerONDelay despite the Boot Delay label in the log.
                        // BootDelay has its own key further down.
                        PowerONDelay = lineBufferToInt32(buffer, "PowerONDelay", "Boot Delay", PowerONDelay);
                        CommandDelay = lineBufferToInt32(buffer, "CommandDelay", "Command Delay", CommandDelay);
                        ReadTimeout = lineBufferToInt32(buffer, "ReadTimeout", "Read Timeout", ReadTimeout);
                        KeepAlive = lineBufferToInt32(buffer, "KeepAlive", "Keep Alive", KeepAlive);
                        Repeats = lineBufferToInt32(buffer, "Repeats", "Number of Repeat", Repeats);
                        PowerONCommands = lineBufferToStringList(buffer, "PowerONCommands", "Boot Commands (Power ON)", PowerONCommands);
                        // The key is InitializationCommands. The one-entry default is replaced by
                        // whatever tokens follow the key, which can be none.
                        InitCommands = lineBufferToStringList(buffer, "InitializationCommands", "Initialization Commands (Beamer INIT)", InitCommands);
                        // Viewsonic Command Strings
                        //
                        CmdsPOWERON = lineBufferToStringList(buffer, "CMDsPowerON", "Commands (Power ON)", CmdsPOWERON);
                        CmdsPOWEROFF = lineBufferToStringList(buffer, "CMDsPowerOFF", "Commands (Power OFF)", CmdsPOWEROFF);
                        CmdsGETPOWERSTATE = lineBufferToStringList(buffer, "CMDsGetPowerState", "Commands (Power ?)", CmdsGETPOWERSTATE);
                        CmdsHDMI = lineBufferToStringList(buffer, "CMDsHDMI", "Commands (HDMI)", CmdsHDMI);
                        CmdsBLANK = lineBufferToStringList(buffer, "CMDsBlank", "Commands (Blank)", CmdsBLANK);
                        CmdsUNBLANK = lineBufferToStringList(buffer, "CMDsUnBlank", "Commands (UnBlank)", CmdsUNBLANK);
                        CmdsGETBLANKSTATE = lineBufferToStringList(buffer, "CMDsGetBlankState", "Commands (GetBlankState)", CmdsGETBLANKSTATE);
                        CmdsSTATUSREAD = lineBufferToStringList(buffer, "CMDsStatusRead", "Commands (Status Read)", CmdsSTATUSREAD);
                        CmdsLAMPMODENORMAL = lineBufferToStringList(buffer, "CMDsLampModeNormal", "Commands (LampMode Normal)", CmdsLAMPMODENORMAL);
                        CmdsLAMPMODEECO = lineBufferToStringList(buffer, "CMDsLampModeEco", "Commands (LampMode ECO)", CmdsLAMPMODEECO);
                        CmdsGETLAMPMODE = lineBufferToStringList(buffer, "CMDsGetLampMode", "Commands (LampMode ?)", CmdsGETLAMPMODE);
                        // CMDs3DON and CMDs3DOFF are not prefixes of each other, so a line for one
                        // never also updates the other.
                        Cmds3DON = lineBufferToStringList(buffer, "CMDs3DON", "Commands (3D DLP)", Cmds3DON);
                        Cmds3DNVIDIA = lineBufferToStringList(buffer, "CMDs3DNvidia", "Commands (3D NVidia)", Cmds3DNVIDIA);
                        Cmds3DOFF = lineBufferToStringList(buffer, "CMDs3DOFF", "Commands (3D OFF)", Cmds3DOFF);
                        // The key is CMDsGet3DState, although the property is named after the
                        // stereo mode.
                        CmdsGETSTEREOMODE = lineBufferToStringList(buffer, "CMDsGet3DState", "Commands (3D ?)", CmdsGETSTEREOMODE);
                        // The _On and _Off keys do not overlap, because CMDs3DSwapEyes_On is not a
                        // prefix of CMDs3DSwapEyes_Off.
                        Cmds3DSWAPEYES_ON = lineBufferToStringList(buffer, "CMDs3DSwapEyes_On", "Commands (3D SwapEyes On)", Cmds3DSWAPEYES_ON);
                        Cmds3DSWAPEYES_OFF = lineBufferToStringList(buffer, "CMDs3DSwapEyes_Off", "Commands (3D SwapEyes Off)", Cmds3DSWAPEYES_OFF);
                        CmdsGET3DSWAPEYES = lineBufferToStringList(buffer, "CMDsGet3DSwapEyesState", "Commands (3D SwapEyes ?)", CmdsGET3DSWAPEYES);
                        CmdsMONOREAL = lineBufferToStringList(buffer, "CMDsMonoReal", "Commands (Image Mono Real)", CmdsMONOREAL);
                        CmdsMONODYNAMIC = lineBufferToStringList(buffer, "CMDsMonoDynamic", "Commands (Image Mono Dynamic)", CmdsMONODYNAMIC);
                        CmdsMONODEFAULT = lineBufferToStringList(buffer, "CMDsMonoDefault", "Commands (Image Mono Default)", CmdsMONODEFAULT);
                        CmdsMONOPHOTO = lineBufferToStringList(buffer, "CMDsMonoPhoto", "Commands (Image Mono Photo)", CmdsMONOPHOTO);
                        CmdsMONOPRESENTATION = lineBufferToStringList(buffer, "CMDsMonoPresentation", "Commands (Image Mono Presentation)", CmdsMONOPRESENTATION);
                        CmdsSTEREOREAL = lineBufferToStringList(buffer, "CMDsStereoReal", "Commands (Image Stereo Real)", CmdsSTEREOREAL);
                        CmdsSTEREODYNAMIC = lineBufferToStringList(buffer, "CMDsStereoDynamic", "Commands (Image Stereo Dynamic)", CmdsSTEREODYNAMIC);
                        // The default-mode list replaces the full six-step default sequence with
                        // whatever the line lists, in the given order.
                        CmdsDEFAULTMODE = lineBufferToStringList(buffer, "CMDsDefaultMode", "Commands (Default Mode)", CmdsDEFAULTMODE);
                        CmdsGETIMAGEMODE = lineBufferToStringList(buffer, "CMDsGetImageMode", "Commands (Get Image Mode)", CmdsGETIMAGEMODE);
                        Cmds3DFS = lineBufferToStringList(buffer, "CMDs3DFS", "Commands (3D FS)", Cmds3DFS);
                        Cmds3DSBS = lineBufferToStringList(buffer, "CMDs3DSBS", "Commands (3D SBS)", Cmds3DSBS);
                        // The VM commands
                        CmdsVMVIVID = lineBufferToStringList(buffer, "CMDsVMVivid", "Commands (VM Vivid)", CmdsVMVIVID);
                        CmdsVMGAME = lineBufferToStringList(buffer, "CMDsVMGame", "Commands (VM Game)", CmdsVMGAME);
                        CmdsVMMOVIE = lineBufferToStringList(buffer, "CMDsVMMovie", "Commands (VM Movie)", CmdsVMMOVIE);
                        CmdsVMBRIGHTEST = lineBufferToStringList(buffer, "CMDsVMBrightest", "Commands (VM Brightest)", CmdsVMBRIGHTEST);
                        CmdsVMUSER = lineBufferToStringList(buffer, "CMDsVMUser", "Commands (VM User)", CmdsVMUSER);
                        CmdsVMSTATE = lineBufferToStringList(buffer, "CMDsVMState", "Commands (VM Get Mode)", CmdsVMSTATE);
                        // The UM commands
                        CmdsUMBRIINC = lineBufferToStringList(buffer, "CMDsUMBriInc", "Commands (UM Bri +)", CmdsUMBRIINC);
                        CmdsUMBRIDEC = lineBufferToStringList(buffer, "CMDsUMBriDec", "Commands (UM Bri -)", CmdsUMBRIDEC);
                        CmdsUMCONTINC = lineBufferToStringList(buffer, "CMDsUMContInc", "Commands (UM Cont +)", CmdsUMCONTINC);
                        CmdsUMCONTDEC = lineBufferToStringList(buffer, "CMDsUMContDec", "Commands (UM Cont -)", CmdsUMCONTDEC);
                        CmdsUMSHARPINC = lineBufferToStringList(buffer, "CMDsUMSharpInc", "Commands (UM Sharp +)", CmdsUMSHARPINC);
                        CmdsUMSHARPDEC = lineBufferToStringList(buffer, "CMDsUMSharpDec", "Commands (UM Sharp -)", CmdsUMSHARPDEC);
                        CmdsUMSATINC = lineBufferToStringList(buffer, "CMDsUMSatInc", "Commands (UM Sat +)", CmdsUMSATINC);
                        CmdsUMSATDEC = lineBufferToStringList(buffer, "CMDsUMSatDec", "Commands (UM Sat -)", CmdsUMSATDEC);

                        CmdsFOCUSDEC = lineBufferToStringList(buffer, "CMDsFocusDec", "Commands (Focus -)", CmdsFOCUSDEC);
                        CmdsFOCUSINC = lineBufferToStringList(buffer, "CMDsFocusInc", "Commands (Focus +)", CmdsFOCUSINC);
                        // The horizontal keystone keys carry no H, while the vertical ones carry a
                        // V. CMDsKEYSTONEDec is not a prefix of CMDsKEYSTONEVDec, so the two pairs
                        // are read separately.
                        CmdsKEYSTONEHDEC = lineBufferToStringList(buffer, "CMDsKEYSTONEDec", "Commands (KEYSTONE H-)", CmdsKEYSTONEHDEC);
                        CmdsKEYSTONEHINC = lineBufferToStringList(buffer, "CMDsKEYSTONEInc", "Commands (KEYSTONE H+)", CmdsKEYSTONEHINC);
                        CmdsKEYSTONEVDEC = lineBufferToStringList(buffer, "CMDsKEYSTONEVDec", "Commands (KEYSTONE V-)", CmdsKEYSTONEVDEC);
                        CmdsKEYSTONEVINC = lineBufferToStringList(buffer, "CMDsKEYSTONEVInc", "Commands (KEYSTONE V+)", CmdsKEYSTONEVINC);

                        // Brennenstuhl PDU commands
                        //
                        BrennenstuhlIPs = lineBufferToStringList(buffer, "BrennenstuhlIPs", "Brennenstuhl PDUs (IP)", BrennenstuhlIPs);
                        BrennenstuhlUsername = lineBufferToString(buffer, "BrennenstuhlUsername", "Brennenstuhl PDUs (Username)", BrennenstuhlUsername);
                        BrennenstuhlPassword = lineBufferToString(buffer, "BrennenstuhlPassword", "Brennenstuhl PDUs (Password)", BrennenstuhlPassword);
                        BrennenstuhlSwitchDelay = lineBufferToInt32(buffer, "BrennenstuhlSwitchDelay", "Brennenstuhl PDUs (SwitchDelay)", BrennenstuhlSwitchDelay);

                        // Beamer BootDelay
                        BootDelay = lineBufferToInt32(buffer, "BootDelay", "BootDelay", BootDelay);
                    }
                }
            }
            catch (Exception e) {
                // Only the exception message and file name are logged, not the failing line. For
                // example, a line Repeats x throws a FormatException: Repeats keeps its earlier
                // value, and no line after it is read.
                logger.Error(String.Format("Error while reading the configuration file {0}: {1}\n\n", filename, e.Message));
            }
            finally {
                // This runs after both success and failure, so a failed load leaves both the error
                // line and this finished line in the log.
                logger.Info("Finished loading the configuration.\n\n");
            }
            // This assigns the reference, so both properties then point at the same List object,
            // and a change made through one is visible through the other. It runs even when
            // reading stopped early. If the AVRPorts line was never reached, the alias is to the
            // default empty list.
            if (AVRCommunicationMethod == 2)
                DynamicAVRPorts = AVRPorts;
        }
    }
} // namespace n2s
