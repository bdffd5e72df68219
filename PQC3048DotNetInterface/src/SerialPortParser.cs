/*
 * Decodes one binary message per ReceiveMessage call, reading the serial port one byte at a time
 * through a state machine. A message is '#', a raw message-number byte, a raw payload-length byte,
 * that many payload bytes, then one closing byte. Each call restarts by waiting for '#', so bytes
 * before it are skipped. When the port has a read timeout, ReadByte throws TimeoutException and
 * the partial message is discarded. CapturePdmData calls one parser repeatedly on the same port.
 */
using System;
using System.Collections;
using System.IO.Ports;

namespace PQC3048DotNetInterface
{
    public class SerialPortParser
    {
        //Private enums

        private enum ParserState
        {
            WAITING_FOR_START_OF_MESSAGE_SYMBOL,
            WAITING_FOR_MESSAGE_TYPE,
            WAITING_FOR_NUM_PAYLOAD_BYTES,
            RECEVING_PAYLOAD,
            WAITING_FOR_END_OF_MESSAGE_SYMBOL,
            MESSAGE_RECEIVED
        }

        //Private data members
        ParserState _parserState;
        SerialPort _serialPort;

        byte[] _receiveBuffer;

        public SerialPortParser(SerialPort instrumentSerialPort)
        {
            _serialPort = instrumentSerialPort;
            _parserState = ParserState.WAITING_FOR_START_OF_MESSAGE_SYMBOL;

            _receiveBuffer = new byte[10];
        }

        public Pqc3048Message ReceiveMessage()
        {
            ArrayList payloadArrayList = new ArrayList();
            Pqc3048Message newMessage = new Pqc3048Message();
            int payloadIndex = 0;
            int packetPayloadSize = 0;

            _parserState = ParserState.WAITING_FOR_START_OF_MESSAGE_SYMBOL;

            while (_parserState != ParserState.MESSAGE_RECEIVED)
            {
                // Each pass reads exactly one byte before the switch, so each state consumes one
                // byte.
                _receiveBuffer[0] = (byte)this._serialPort.ReadByte();

                switch (_parserState)
                {
                    case ParserState.WAITING_FOR_START_OF_MESSAGE_SYMBOL:
                        if (_receiveBuffer[0] == '#')
                        {
                            _parserState = ParserState.WAITING_FOR_MESSAGE_TYPE;
                        }
                        break;

                    case ParserState.WAITING_FOR_MESSAGE_TYPE:
                        // The raw byte is cast directly, e.g. 0x23 gives MSG_EVENT_CAPTURE_DONE. A
                        // value outside the enum is still accepted.
                        newMessage.MessageNumber = (MessageNumberEnum)_receiveBuffer[0];
                        _parserState = ParserState.WAITING_FOR_NUM_PAYLOAD_BYTES;
                        break;

                    case ParserState.WAITING_FOR_NUM_PAYLOAD_BYTES:
                        // The length is a raw byte from 0 to 255, not an ASCII digit.
                        packetPayloadSize = _receiveBuffer[0];
                        _parserState = ParserState.RECEVING_PAYLOAD;
                        break;

                    // Once payloadIndex reaches the length, the next byte completes the message
                    // whatever its value. With length 3, bytes four to six are payload and byte
                    // seven ends the message; with length 0, the first byte after the length ends
                    // it.
                    case ParserState.RECEVING_PAYLOAD:
                        if (payloadIndex < packetPayloadSize)
                        {
                            payloadArrayList.Add(_receiveBuffer[0]);
                            payloadIndex++;
                        }
                        else
                        {
                            if (payloadIndex == packetPayloadSize)
                            {
                                // CopyTo works only because every element in the ArrayList is a
                                // boxed byte.
                                newMessage.PayloadBytes = new byte[payloadArrayList.Count];
                                payloadArrayList.CopyTo(newMessage.PayloadBytes);

                                payloadIndex = 0;

                                _parserState = ParserState.MESSAGE_RECEIVED;
                            }

                            // After the payload, the termination byte completes the message.
                            if (_receiveBuffer[0] == ':')
                            {
                                _parserState = ParserState.MESSAGE_RECEIVED;
                            }
                        }

                        break;

                    case ParserState.WAITING_FOR_END_OF_MESSAGE_SYMBOL:
                        if (_receiveBuffer[0] == ':')
                        {
                            _parserState = ParserState.MESSAGE_RECEIVED;
                        }
                        break;
                }
            }

            return newMessage;
        }
    }
}
