/*
 * Immutable holder of a string identifier, set once at construction.
 */
namespace CALRIVAN {
    public class Command {
        public string Identifier { get; }

        public Command(string identifier) {
            Identifier = identifier;
        }
    }
}
