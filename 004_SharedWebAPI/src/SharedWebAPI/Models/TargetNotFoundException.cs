/*
 * Exception for a target that cannot be found, with the usual three constructors: empty, with a
 * message, and with a message and an inner exception.
 */
using System;

namespace SharedWebAPI.Models {
    public class TargetNotFoundException : Exception {
        public TargetNotFoundException() {

        }

        public TargetNotFoundException(string message) : base(message) {

        }

        public TargetNotFoundException(string message, Exception inner) : base(message, inner) {

        }
    }
}
