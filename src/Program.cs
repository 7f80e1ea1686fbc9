/*
 * Starts the editor. Main runs the form that CreateEditor builds. CreateEditor reads the robot
 * file named on the command line, builds a serial port from the file's COM name and speed, and
 * tries to open it. It then hands the robot info, the port and the file name to MortionMake, which
 * tests also construct through this method.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace RSCMortionEditor
{
    public static class Program
    {
        // 使い方: RSCMortionEditor.exe ロボット情報ファイル
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(CreateEditor(args[0]));
        }

        // ロボット情報ファイルを読み、そのCOMポートを開いて編集画面を作る
        public static MortionMake CreateEditor(string fileName)
        {
            RobotInfo robotInfo = new RobotInfo(fileName);
            SerialPort serialPort = new SerialPort(robotInfo.ComName, robotInfo.ComBps);
            try
            {
                serialPort.Open();
            }
            catch (Exception)
            {
                // 開けなくても起動する。サーボを動かすときに comChk が警告する
            }
            return new MortionMake(robotInfo, serialPort, fileName);
        }
    }
}
