/*
 * Sends and receives framed text messages over one IPv4 TCP socket. Each frame is the marker
 * "BFCRMXML", a two-digit check length, an eight-digit zero-padded byte count of the body, the
 * body, then the check section. Socket_Receive reads the 18-character header through IsReceived,
 * then the body and check sections of the declared sizes, and keeps each part in fields that the
 * Get_ methods return. A Socket_Connet call must succeed before sending or receiving. After
 * Socket_Close the socket field is null, so the instance cannot be used again.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BrireTo.Order.BLL
{
    public class Socket_Fc
    {
        public const string Error_Connect = "服务器连接失败!";
        public const string Error_Send = "发送数据失败!";
        public const string Error_Recieve = "接收数据失败!";
        #region 接收数据总长度
        /// <summary>
        /// Both lengths are parsed from the last header and are valid only after IsReceived returns
        /// true.
        /// </summary>
        private int Check_Size;
        private int Xml_Size;

        /// <summary>
        /// Receive sets this when the peer closed the connection (a read returned zero bytes) or a
        /// read threw, so its callers stop and report failure.
        /// </summary>
        private bool Flag_Receive;
        #endregion

        #region Private String
        private string Receive_Top = "";
        private string Receive_Xml = "";
        private string Receive_Check = "";
        #endregion
        #region 主要函数
        
        
        /// <summary>
        /// 客户端连接服务器
        /// </summary>
        /// <param name="HostName">服务器的域名</param>
        /// <param name="Port">端口</param>
        /// <returns></returns>
        public bool Socket_Connet(string HostName,int Port)
        {
            // Any exception, including an unresolved host or a refused connection, is turned into
            // false and then discarded.
            try
            {
                socket.Connect(HostName, Port);
                return true;
            }
            catch (Exception)
            {
                return false;
            }            
        }

        
        /// <summary>
        /// 客户端连接服务器
        /// </summary>
        /// <param name="Ip">服务器IP地址</param>
        /// <param name="Port">端口</param>
        /// <returns></returns>   
        public bool Socket_Connet(IPAddress Ip, int Port)
        {
            try
            {
                socket.Connect(Ip, Port);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }       


        /// <summary>
        /// 客户端连接服务器
        /// </summary>
        /// <param name="HostEP">服务器Ip、Port端点</param>
        /// <returns></returns>
        public bool Socket_Connet(IPEndPoint HostEP)
        {
            try
            {
                socket.Connect(HostEP);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        

        /// <summary>
        /// 断开连接
        /// </summary>
        /// <returns></returns>
        public bool Socket_Close()
        {
            try
            {
                // Shutdown comes before Close. If either call throws, for example on a socket that
                // never connected, the method returns false and the field keeps its socket.
                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
                GC.Collect();
                socket = null;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="SendConnect"></param>
        /// <returns></returns>
        public bool Socket_Send(string SendConnect)
        {
            string sds;
            string sendNum;
            int TmpNum;
            byte[] MsgSend;
            try
            {
                sds = "";

                int Send2bytes = Encoding.Default.GetBytes(SendConnect).Length;
                sendNum = Send2bytes.ToString();
                // The count is in Encoding.Default bytes, not characters. For a body "abc" this
                // builds "BFCRMXML0800000003abc12345678", where "08" declares the eight-character
                // trailer.
                sds = sds + "BFCRMXML08" + sendNum.PadLeft(8, Convert.ToChar("0")).ToString() + SendConnect + "12345678";

                // The check runs after the frame is built, so an empty body builds a frame but
                // sends nothing and reports failure.
                if (SendConnect == "")
                {
                    return false;
                }

                TmpNum = Encoding.Default.GetBytes(sds).Length;
                MsgSend = new byte[TmpNum];
                MsgSend = Encoding.Default.GetBytes(sds);
                socket.Send(MsgSend, MsgSend.Length, SocketFlags.None);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        #region 接收数据准备
        public bool IsReceived()
        {
            Receive_Top = Receive(18);
            if(Flag_Receive)
                return false;
            else {
                                
                // Positions 8–9 hold the check length and 10–17 the body length. With
                // NumberStyles.None, a sign or whitespace makes parsing fail. For example,
                // "0800000003" gives a check size of 8 and a body size of 3.
                if (Receive_Top.Length >= 18 && Receive_Top.Substring(0, 8) == "BFCRMXML")
                {
                    int checkSize;
                    int xmlSize;
                    if (!int.TryParse(Receive_Top.Substring(8, 2), NumberStyles.None, CultureInfo.InvariantCulture, out checkSize)
                        || !int.TryParse(Receive_Top.Substring(10, 8), NumberStyles.None, CultureInfo.InvariantCulture, out xmlSize))
                    {
                        return false;
                    }
                    Check_Size = checkSize;
                    Xml_Size = xmlSize;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        //接收数据，直到收到所需要的字节数
        private string Receive(int target_size)
        {
            Flag_Receive = false;
            // The buffer is capped at 8192 bytes. A size of zero or less gives an empty buffer,
            // and the loop returns "" without reading.
            byte[] InputByte = new byte[Math.Min(Math.Max(target_size, 0), 8192)];
            int TmpInByte = 0;
            int InByteCount = 0;
            string Input_String = "";
            // One decoder is kept across reads, so a multi-byte character split between two reads
            // is joined. Its state is flushed only on the read that reaches target_size.
            Decoder decoder = Encoding.Default.GetDecoder();
            while (InByteCount < target_size)
            {
                try
                {
                    // Each read asks for no more than the bytes still missing, so it never takes
                    // bytes that belong to the next section or frame.
                    TmpInByte = socket.Receive(InputByte, Math.Min(InputByte.Length, target_size - InByteCount), SocketFlags.None);
                    if (TmpInByte == 0)
                    {
                        Flag_Receive = true;
                        break;
                    }
                    InByteCount += TmpInByte;
                    char[] chars = new char[decoder.GetCharCount(InputByte, 0, TmpInByte, InByteCount >= target_size)];
                    decoder.GetChars(InputByte, 0, TmpInByte, chars, 0, InByteCount >= target_size);
                    Input_String += new string(chars);
                }
                catch (Exception)
                {
                    Flag_Receive = true;
                    break;
                }
            }
            return Input_String;
        }
        
        public bool Socket_Receive()
        {
            if (IsReceived())
            {
                // The body is read before the check section, matching the order in which
                // Socket_Send writes them.
                Receive_Xml = Receive(Xml_Size);
                if (Flag_Receive)
                    return false;

                Receive_Check = Receive(Check_Size);
                if (Flag_Receive)
                    return false;
                return true;
            }
            return false;
        }
        
        public string Get_Receive_Str()
        {
            // Joining the three parts gives the received frame back as decoded text.
            return Receive_Top + Receive_Xml + Receive_Check;
        }
        public string Get_Receive_Top()
        {
            return Receive_Top;
        }
        public string Get_Receive_Xml()
        {
            return Receive_Xml;
        }
        public string Get_Receive_Check()
        {
            return Receive_Check;
        }
        #endregion
        #endregion
        #region Sockets Init
        /// <summary>
        /// The socket is created with the instance and is IPv4 only. An IPv6 address or endpoint
        /// therefore makes Socket_Connet return false.
        /// </summary>
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        #endregion
    }
}
