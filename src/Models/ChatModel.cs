/*
 * A chat message and its sender. MessageType picks the cell in ChatTemplateSelector, and Latitude
 * and Longitude are nullable, so a message can carry no location.
 */
using System;

namespace MelveLia.Models
{
    public class ChatModel
    {
        public int Sequence { get; set; }
        public string UserGuid { get; set; }
        public string UserNickname { get; set; }
        public string Message { get; set; }
        public string MessageType { get; set; }
        public DateTime Created { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }
}
