package org.selronix.example;

import org.selronix.jcobridge.JCListener;

/** A listener of the example's own (Java side of C2JExample.CalculatorListener): "compute" carries the operands as extra data, the .NET handler sets the result as return data. */
public class Calculator extends JCListener {
    public Calculator(String key) {
        super(key);
    }

    public Object compute(String operation, Object... operands) {
        raiseEvent("compute", operation, operands);
        return getReturnData();
    }
}
