/*
 * Contract for a tokenizer bound to one Type: it walks a value into a JsonFx token list and
 * returns a bool.
 */
using System;
using System.Collections.Generic;
using JsonFx.Serialization;
using JsonFx.Serialization.GraphCycles;

namespace DeckTracker {
  interface IDwdTypeTokenizer {
    bool Tokenize(DwdModelWalker walker, ICycleDetector detector, List<Token> tokens, object value);
    Type TokenizedType { get; }
  }
}
