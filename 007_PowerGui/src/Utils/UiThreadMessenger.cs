using System;
using System.Windows.Forms; //Only message enging. NO UI is used.

namespace PowerGui.Utils {

    /// <summary>
    /// Allows messages to be posted from other threads and run on the UI message queue.
    /// The UIThreadMessenger form doesn't actually show, but is necessary to let us use control.
    /// </summary>
    /// <remarks>
    /// You can use this class to easily request the UI message pump executes some action.
    /// UIThreadMessenger external calls run on your thread, and the UI thread runs asynchronously in the
    /// near future to actually do the work.
    /// 
    /// Typically, you'll create an instance of UIThreadMessenger when your program starts on the main
    /// UI thread. As an alternative, if you always start on the UI thread, you can use the shared
    /// Singleton MainUIMessenger.
    /// </remarks>
    public class UIThreadMessenger : IDisposable {
        #region Static variables -------------------------------------

        /// <summary>
        /// Stays null until InitMainUIThread runs, so MainUIMessenger returns null before that
        /// call.
        /// </summary>
        private static UIThreadMessenger mainUIMessenger;

        #endregion //static variables

        #region Static Properties & Methods --------------------------
        /// <summary>
        /// Provides a shared Singleton UI Thread Messenger.
        /// </summary>
        public static UIThreadMessenger MainUIMessenger {
            get {
                return mainUIMessenger;
            }
        }


        /// <summary>
        /// Can be called on the main UI thread to create the MainUI messenger. Must
        /// be called before the MainUI messenger is accessed. Subsequent calls
        ///   from the main thread do nothing. Subsequent calls from any other
        ///   thread generate an exception - the UIthreadMessenger MUST be init
        /// in the main UI thread
        /// </summary>
        public static void InitMainUIThread() {
            // Only the first call creates the messenger. A later call is rejected only when it
            // comes from a thread other than the one that owns the messenger's window handle.
            if( mainUIMessenger == null )
                mainUIMessenger= new UIThreadMessenger();
            else
                if( mainUIMessenger.messenger.InvokeRequired )
                    throw new InvalidOperationException( "Trying to init again from an other thread." );
        }

        #endregion //static properties & methods

        #region Private vars -----------------------------------------
        private readonly MessengerForm messenger;
        #endregion //private vars

        #region Costructors ------------------------------------------
        /// <summary>
        /// Use this for more flexibility than the MainUIThread singleton provides. Typically
        /// you'll create this with an instance in the main UI thread, but you could create
        /// one in some other thread instead. You can create as many UIThreadMessengers
        /// as you need to by creating multiple instances.
        /// </summary>
        public UIThreadMessenger() {
            // The form's handle fixes which thread runs the posted work, so this constructor must
            // run on the thread whose message loop should execute it.
            messenger = new MessengerForm();
            // Forces the window handle to be created on the constructing thread.
            IntPtr handle= messenger.Handle;
        }

        #endregion //constructors

        #region Invoke functions -------------------------------------
        /// <summary>
        /// Ask the UI thread to execute a message. This may be called from any thread.
        /// It does not actually invoke it inline; nor does it block until the UI thread
        /// actually invokes it in the future.
        /// </summary>
        /// <param name="msg">the action to invoke on the UI thread</param>
        public void Invoke( UIMessage msg ) {
            // The null check happens on the caller's thread. Without it, the failure would surface
            // later, inside the UI thread's message processing.
            if( msg == null )
                throw new ArgumentNullException( "msg" );
            // MessengerForm.Invoke is a part of Control.Invoke; messenger is a Control.
            messenger.BeginInvoke( new Action<UIMessage>( messenger.ThreadedSendMessage ), msg );
        }

        /// <summary>
        /// Ask the UI thread to act on a data item via an action. Often you want to read a property
        /// of some object and then update a UI control property. Because only the UI thread can
        /// work on UI controls, all you need to tell us is:
        ///   (Object.property): isVisible => Control.visible
        /// This can be done via:
        ///   Invoke( item=> Control.visible= item.isVisible, myObject );
        /// data can be any non-null object
        /// </summary>
        /// <remarks>
        ///  Within the action (special formats of closure):
        ///     Use data for the parameter of action,
        ///     Use () for any reference to a mutable local variable in the original scope.
        ///     Use references to immutable values from the original scope with no changes.
        /// </remarks>
        /// <typeparam name="T">The type of data to operate upon in the action.</typeparam>
        /// <param name="action">The action to invoke on the given data in the UI thread</param>
        /// <param name="data">The parameter to invoke the action with</param>
        public void Invoke<T>( Action<T> action, T data ) {
            // Only the action is checked. data may be null when T allows it, and the action
            // receives it unchanged.
            if( action == null )
                throw new ArgumentNullException( "action" );
            // MessengerForm.Invoke is a part of Control.Invoke; messenger is a Control.
            messenger.BeginInvoke( (SendAction<T>)messenger.ThreadedSendMessage2<T>, action, data );
        }

        #endregion //Invoke variants

        #region IDisposable Members

        /// <summary>
        /// Implement IDisposable for UIThreadMessenger. You must explicitly call dispose when the
        /// main form of the application closes.
        /// </summary>
        public void Dispose() {
            // Disposing destroys the window handle, and any Invoke made after that throws instead
            // of queuing. Messages still waiting in the queue are not guaranteed to run.
            messenger.Dispose();
        }

        #endregion

        //Private message stuff here --------------
        private delegate void SendAction<T>( Action<T> msg, T data );

        /// <summary>
        /// This form doesn't actually show. It just tries to get out of the way.
        /// </summary>
        private class MessengerForm : Form {
            /// <summary>
            /// Runs on the thread that created the handle. An exception thrown by msg propagates
            /// into that thread's message loop.
            /// </summary>
            public void ThreadedSendMessage( UIMessage msg ) {
                msg.Invoke();
            }
            public void ThreadedSendMessage2<T>( Action<T> msg, T data ) {
                msg.Invoke( data );
            }
        }
    }
}
