using System;

using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.IO;

namespace Smart_Control.NET_wrapper.system //Attention, le namespace doit être différent de celui de la DLL, sinon la class "types" n'est pas référencée (cause) et le descriptif de la methode est introuvable dans le fichier de description XML.
{
    //USAGE : Ce programme permet de se connecter à un serveur distant via le réseau. Cela est utile par exempe lorsque le serveur se trouve sur une machine virtuelle. En effet les communications réseaux avec protocole TCP sont supportées par la plateforme VMWare. Seul le port 1308 doit être réservé.

    internal class Network
    {
        private Socket _socket; //Communications sockets.
        private IPHostEntry _hostEntry; //Permet de gerer les adresses IP. L'instance "_hostEntry" contient le DNS ou l'adresse IP du serveur.
        private IPEndPoint _ipe;
        private bool _try_connecting;

        public static bool ACTIVATE_CRC_VERIFICATION;

        // Create a network instance without parameters, use SetServerName function to update it (this allows to manage errors in UI thread)

        public Network()
        {
            // _hostEntry stays null until SetServerName is called, and Connect throws before that.
            _try_connecting = false;
        }

        // Create a network instance and updates the server name, may raise an exception on UI thread, use Connect() to handle this exception

        public Network(String ServerName)
        {
            _try_connecting = false;
            _hostEntry = Dns.GetHostEntry(ServerName); //Recupère le DNS d'un domaine spécifique. Les noms des machines virtuelles  créées avec VMWare ne sont pas des noms de domaines ou d'adresses IP valides. Il faut ajouter les fichiers "C:\server\hosts" et "C:\server\lmhosts", avec les contenus respectifs "1.2.3.4 zone1" et "1.2.3.4 zone1" en remplaçant 1.2.3.4 par l'adresse IP réelle du serveur. Des erreurs peuvent apparaitre si l'une de ces lignes est incorrecte, corriger alors "Fichier:/C:/Windows/System32/drivers/etc/hosts".
        }

        // Updates the server name

        public void SetServerName(String ServerName)
        {
            _hostEntry = Dns.GetHostEntry(ServerName); //Recupère le DNS d'un domaine spécifique. Les noms des machines virtuelles  créées avec VMWare ne sont pas des noms de domaines ou d'adresses IP valides. Il faut ajouter les fichiers "C:\server\hosts" et "C:\server\lmhosts", avec les contenus respectifs "1.2.3.4 zone1" et "1.2.3.4 zone1" en remplaçant 1.2.3.4 par l'adresse IP réelle du serveur. Des erreurs peuvent apparaitre si l'une de ces lignes est incorrecte, corriger alors "Fichier:/C:/Windows/System32/drivers/etc/hosts".
        }

        public bool Connect() //Connexion au serveur.
        {
            _socket = null;
            _try_connecting = true;
            uint tries = 0;
            do
            {
                // Tries every resolved address on port 1308, with each pass covering the whole
                // list. With MAX_SEND_TRY at 3 there are at most 3 passes, and at 0 there is still
                // one pass.
                foreach (var address in _hostEntry.AddressList) //Pour chaque adresses IP contenue dans l'entrée DNS...
                {
                    _ipe = new IPEndPoint(address, 1308); //On défini un point final pour la nouvelle connexion : l'IP du serveur et le port sur lequel écoute le serveur.
                    Socket tempSocket = new Socket(_ipe.AddressFamily, SocketType.Stream, ProtocolType.Tcp); //On crée un socket de communication.

                    try
                    {
                        tempSocket.Connect(_ipe); //On tente de connecter la socket au serveur.
                    }
                    catch//Si on ne parvient pas à se connecter à un serveur fonctionnant avec l'adresse IP... peut-être qu'un autre fonctionne avec...
                    {
                    }

                    if (tempSocket.Connected) //La connexion a réussi!
                    {
                        _socket = tempSocket; //Connexion établi.
                        break;
                    }
                }
            } while (_try_connecting && _socket == null && ++tries < Config.MAX_SEND_TRY);

            return _socket != null;
        }

        public void Disconnect() //Déconnexion du serveur.
        {
            _try_connecting = false;
            if (_socket != null)
            {
                // The server is told before the socket closes. Disconnect(false) leaves the socket
                // unusable for reconnecting.
                this.SendCode(Codes.SC_DISCONNECT); //Prévient le serveur qu'il sofermer le socket de communication.
                _socket.Disconnect(false); //Ferme le socket client.
                _socket = null;
            }
        }

        public void DisconnectAndRemoveInstance() //Déconnexion du serveur.
        {
            _try_connecting = false;
            if (_socket != null)
            {
                this.SendCode(Codes.SC_DISCONNECT_RM_INSTANCE); //Prévient le serveur qu'il sofermer le socket de communication.
                _socket.Disconnect(false); //Ferme le socket client.
                _socket = null;
            }
        }

        public void Reconnect() //Reconnexion au serveur.
        {
            try
            {
                // Reuses the last endpoint. Any failure, including a null socket, falls back to a
                // full Connect.
                _socket.Connect(_ipe); //On tente de connecter la socket au serveur.
            }
            catch
            {
                Connect();
            }
        }

        // Returns if the connection is already initiated with remote server

        public bool IsConnected()
        {
            if (_socket == null)
                return false;

            // Socket.Connected reflects the last operation, not a live check.
            return _socket.Connected;
        }

        // Sends a buffer to the remote server, optionally waits for reception confirmation

        public bool Send(byte[] data, bool return_receipt = true)
        {
            try
            {
                byte[] cksum = new Crc16Ccitt().ComputeChecksumBytes(data);
                IEnumerable<byte> concatedByteArrays = data.Concat(cksum);
                _socket.Send(concatedByteArrays.ToArray());

                // Any reply other than SC_RECEIVED resends the same data with a receipt again.
                if (return_receipt)
                {
                    if (WaitOrder() == Codes.SC_RECEIVED)
                        return true;
                    else
                        return this.Send(data); // Retry
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        // Sends a single byte to the remote server

        public void SendCode(byte code)
        {
            // Codes skip the receipt wait but still carry the CRC, so 1 byte goes out as 3.
            byte[] temp = new byte[1];
            temp[0] = code;
            Send(temp, false);
        }

        // Waits for remote server to order something

        public byte WaitOrder()
        {
            byte[] temp = new byte[1];
            // On a failed receive this returns 0.
            Receive(temp);
            return temp[0];
        }

        // Waits for the remote server to send a specific byte

        public void WaitForCode(byte code)
        {
            byte[] temp = new byte[1];

            // temp starts at 0, so waiting for code 0 returns at once without reading. Other bytes
            // are read and discarded until the code arrives or a receive fails.
            while (temp[0] != code)
                if (!Receive(temp))
                    break;
        }

        // Receives a buffer from the remote server

        public bool Receive(byte[] data, uint resending_counter = 0)
        {
            int bytesread = 0;
            try
            {
                // Each frame is the payload followed by a 2-byte CRC, so a 4-byte integer takes 6
                // bytes on the wire.
                byte[] tempdata = new byte[data.Length + 2];
                byte[] cksum = new byte[2];
                int left = tempdata.Length;

                // Socket.Receive may return fewer bytes than asked, so reading loops until the
                // whole frame is in. A return of 0 means the peer closed, and it is turned into a
                // reset.
                while (bytesread < tempdata.Length) //On vérifie qu'on à bien la taille attendue.
                {
                    int rec = _socket.Receive(tempdata, bytesread, left, SocketFlags.None); //On réceptionne les données du serveur (un entier).
                    if (rec == 0) //Déconnexion du serveur.
                        throw new SocketException((int)SocketError.ConnectionReset);
                    bytesread += rec; //On incrément le nombre de données reçues.
                    left -= rec;
                }

                System.Array.Copy(tempdata, 0, data, 0, data.Length);
                System.Array.Copy(tempdata, data.Length, cksum, 0, 2);

                byte[] computed_cksum = new Crc16Ccitt().ComputeChecksumBytes(data);

                // The checksum is always sent and received, but it is only compared when this
                // static flag is set, and the flag applies to every instance.
                if (ACTIVATE_CRC_VERIFICATION && !cksum.SequenceEqual(computed_cksum))
                {
                    // MessageBox.Show blocks the calling thread until the user closes it.
                    MessageBox.Show("CRC incorrect - Please check the .NET wrapper DLL version");

                    SendCode(Codes.SC_INCORRECT_CRC);

                    // Retry while limit not reached
                    if (resending_counter < 3)
                        return this.Receive(data, resending_counter + 1);
                    else
                    {
                        this.Disconnect();
                        return false;
                    }
                }

                // This acknowledgement is what Send on the other side waits for in WaitOrder.
                SendCode(Codes.SC_RECEIVED); //CODE SC_RECEIVED.
                return true;
            }
            catch
            {
                // Any failure drops the socket, so IsConnected turns false and later Sends return
                // false.
                _socket = null; //erreur: on considère que le serveur est down.
                return false;
            }
        }

        // Receives a byte from the remote server

        public byte ReceiveByte()
        {
            byte[] data = new byte[1];
            Receive(data);
            return data[0];
        }

        // Receives a bool from the remote server

        public bool ReceiveBoolean()
        {
            byte[] data = new byte[1];
            Receive(data);
            return (data[0] != 0);
        }

        // Receives an integer from the remote server

        public int ReceiveInteger()
        {
            byte[] data = new byte[4];
            Receive(data);
            // BitConverter uses the machine byte order, which must match the server.
            return BitConverter.ToInt32(data, 0);
        }

        // Receives a float from the remote server

        public float ReceiveFloat()
        {
            byte[] data = new byte[4];
            Receive(data);
            return BitConverter.ToSingle(data, 0);
        }

        // Receives a string from the remote server

        public String ReceiveString()
        {
            byte[] data = ReceiveData();
            return Encoding.Default.GetString(data);
        }

        // Receives a generic buffer from the remote server

        public byte[] ReceiveData()
        {
            byte[] data;

            // Handshake: request the size, read it as an acknowledged 4-byte integer, then read
            // the payload. Receive acknowledges the payload, and one more SC_RECEIVED follows.
            SendCode(Codes.SC_SIZE_REQUEST);

            int datasize = ReceiveInteger();

            // A size of zero or less drops the socket and yields an empty array.
            if (datasize <= 0)
            {
                _socket = null;
                return new byte[0];
            }

            data = new byte[datasize];

            Receive(data);

            SendCode(Codes.SC_RECEIVED);

            return data;
        }

        // Receives an image from the remote server

        public float[,,] ReceiveArray()
        {
            // The header is four integers: height, width, depth and a layout flag. Height 0
            // returns a 1x1x1 array without reading the rest.
            int height = ReceiveInteger();
            if (height == 0) { return new float[1,1,1]; }
            int width = ReceiveInteger();
            if (width == 0) { width = 1; }
            int zdepth = ReceiveInteger();
            if (zdepth == 0) { zdepth = 1; }

            int heightIncluded = ReceiveInteger();
            
            byte[] data = ReceiveData();

            float[,,] array = new float[height, width, zdepth];

            if (heightIncluded == 1)
            {
                // Flag 1: the payload is 4-byte floats filling the array in row-major [h,w,z]
                // order. A 2x3x1 array takes 24 bytes. Fewer leave trailing zeros, and more make
                // BlockCopy throw.
                float[] tmp = new float[data.Length / 4];

                for (int i = 0; i < tmp.Length; i++)
                    tmp[i] = BitConverter.ToSingle(data, i * 4);

                System.Buffer.BlockCopy(tmp, 0, array, 0, tmp.Length * 4);

                return array;
            }

            if (heightIncluded == 0)
            {
                // Flag 0: each byte becomes one float, but only bytes 0, 4, 8 and so on are kept,
                // so 8 bytes give 2 values.
                float[] tmp = data.Select(b => (float)b).ToArray();

                tmp = tmp.Where((x, i) => i % 4 == 0).ToArray();

                System.Buffer.BlockCopy(tmp, 0, array, 0, tmp.Length * 4);

                return array;
            }


            // Any other flag consumes the payload and returns an all-zero array.
            return array;
        }

        public Image ReceiveImage() //Réception de l'image depuis le serveur.
        {
            MemoryStream mem = new MemoryStream(ReceiveData()); //La classe MemoryStream permet de disposer d'un objet Stream contenant une mémoire tempon. L'objet Bitmap va utiliser ce tempon pour stocker l'image.
            Image myImage;
            using (Image inter = Image.FromStream(mem)) //Cette méthode statique de Bitmap va se charger de convertir un objet "Stream" vers l'objet Bitmap.
            {
                // The Bitmap copy lets the stream be disposed afterwards. An empty payload makes
                // Image.FromStream throw.
                myImage = new Bitmap(inter); //Copie qui ne dépend plus du flux.
            }
            mem.Dispose();
            return myImage;
        }

        public void UploadDXF(byte[] data, bool stacking)
        {
            // Order matters: type code, wait for size request, 4-byte length, wait for SC_UPLOAD,
            // then payload. Each Send waits for its receipt.
            if (stacking)
                SendCode(Codes.SC_DXF_STACKING);
            else
                SendCode(Codes.SC_DXF_CUTTING);
            WaitForCode(Codes.SC_SIZE_REQUEST);
            Send(BitConverter.GetBytes(data.Length));
            WaitForCode(Codes.SC_UPLOAD);
            Send(data);
        }

        public void UploadImage(byte[] data)
        {            
            // No leading code is sent here, so the caller must already have announced the upload.
            WaitForCode(Codes.SC_SIZE_REQUEST);
            Send(BitConverter.GetBytes(data.Length));
            WaitForCode(Codes.SC_UPLOAD);
            Send(data);
        }

        // Sends a string to the remote server

        public void SendText(String text)
        {
            // Encoding.ASCII replaces non-ASCII characters with '?'.
            byte[] data = Encoding.ASCII.GetBytes(text);

            WaitForCode(Codes.SC_SIZE_REQUEST);
            Send(BitConverter.GetBytes(data.Length));
            WaitForCode(Codes.SC_UPLOAD);
            Send(data);
        }
    }
}
