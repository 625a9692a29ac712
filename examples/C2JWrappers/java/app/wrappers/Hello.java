package wrappers;

/** A Java program: prints its arguments and the thread running it */
public class Hello {
    public static void main(String[] args) {
        System.out.println("Hello.main(" + String.join(", ", args) + ") on thread " + Thread.currentThread().getName());
    }
}
